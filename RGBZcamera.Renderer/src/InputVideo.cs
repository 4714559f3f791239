/*
 * Describes one recorded dataset from its config file. It reads the config, counts video frames,
 * and checks on disk whether the raw input and the processed cache exist. Each check looks only at
 * the first and last frame of the video and depth streams. Both checks run once, on first read,
 * and the result is kept for the life of the object. ToString combines the two results into a
 * label.
 */
using System.IO;

using RGBZcamera.Library.Config;

namespace RGBZcamera.Renderer {
    class InputVideo {
        public InputVideo(FileInfo configFile) {
            Config = new ConfigReader(configFile.FullName);
            // The frame range is inclusive: FirstFrame 5 and LastFrame 9 give 5 frames. Only the
            // video range is counted; the depth range is not used here.
            Frames = Config.Video.LastFrame - Config.Video.FirstFrame + 1;
        }

        public ConfigReader Config { get; set; }
        public int Frames { get; set; }

        private bool? dataFound = null;
        public bool DataFound {
            get {
                if (dataFound != null) {
                    return dataFound.Value;
                }

                // The field is set to true before the checks, and each failed check stores false.
                // So both outcomes are cached, and later changes on disk are not seen.
                dataFound = true;

                // Video.Files is a format string filled with the frame number. Frames between the
                // two ends are not checked.
                if (!File.Exists(Path.Combine(Config.InputDir, string.Format(Config.Video.Files, Config.Video.FirstFrame)))) {
                    dataFound = false; return false;
                }
                if (!File.Exists(Path.Combine(Config.InputDir, string.Format(Config.Video.Files, Config.Video.LastFrame)))) {
                    dataFound = false; return false;
                }

                if (!File.Exists(Path.Combine(Config.InputDir, string.Format(Config.Depth.Files, Config.Depth.FirstFrame)))) {
                    dataFound = false; return false;
                }
                if (!File.Exists(Path.Combine(Config.InputDir, string.Format(Config.Depth.Files, Config.Depth.LastFrame)))) {
                    dataFound = false; return false;
                }

                return true;
            }
        }

        private bool? cacheFound = null;
        public bool CacheFound {
            get {
                if (cacheFound != null) {
                    return cacheFound.Value;
                }

                cacheFound = true;

                // Cache names are fixed, with the frame number padded to four digits. Frame 7 maps
                // to processed\video-0007.raw under OutputDir.
                if (!File.Exists(Path.Combine(Config.OutputDir, string.Format(@"processed\video-{0:D4}.raw", Config.Video.FirstFrame)))) {
                    cacheFound = false; 
                    return false;
                }
                if (!File.Exists(Path.Combine(Config.OutputDir, string.Format(@"processed\video-{0:D4}.raw", Config.Video.LastFrame)))) {
                    cacheFound = false; 
                    return false;
                }

                if (!File.Exists(Path.Combine(Config.OutputDir, string.Format(@"processed\depth-{0:D4}.raw", Config.Depth.FirstFrame)))) {
                    cacheFound = false; 
                    return false;
                }
                if (!File.Exists(Path.Combine(Config.OutputDir, string.Format(@"processed\depth-{0:D4}.raw", Config.Depth.LastFrame)))) {
                    cacheFound = false; 
                    return false;
                }

                return true;
            }
        }

        public string Dataset {
            get {
                return Config.DatasetName;
            }
        }

        public override string ToString() {
            // A missing input is reported first, so the cache state only shows when the input
            // exists.
            if (!DataFound) return string.Format("{0} (video not found)", Dataset);
            if (CacheFound) return string.Format("{0} ({1} frames, cached)", Dataset, Frames);
            return string.Format("{0} ({1} frames)", Dataset, Frames);
        }
    }
}
