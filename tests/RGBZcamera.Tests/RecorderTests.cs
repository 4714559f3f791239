/*
 * Exercises the recorder window with its default source and settings. The window is opened from a
 * work folder that sits beside a data folder, so its default capture path becomes data/captured.
 * OpenRecorder clears the shared topology, sets the current directory and reads the form's private
 * settings field by reflection, so a test edits the same Settings object the window holds. Run
 * then previews or records for a fixed time. Tests check panel captions and texture sizes, the
 * frame files and _settings.txt, and that Start and Stop work in either order. Dispose restores
 * the process-wide current directory before it deletes the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RGBZcamera.Recorder;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenNI;
using Xunit;

namespace RGBZcamera.Tests
{
    public class RecorderTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "rgbz-recorder-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This is read when the instance is built, so Dispose can restore the current directory,
        /// which every thread in the process shares.
        /// </summary>
        readonly string oldDirectory = Environment.CurrentDirectory;
        RecorderForm form;
        Thread ui;

        public void Dispose()
        {
            if (form != null)
                TestGraph.CloseWindow(form, ui);
            Environment.CurrentDirectory = oldDirectory;
            Topology.MainInstance.Clear();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // Opens the recorder's window from a folder below data/, as the README starts the program.
        Settings OpenRecorder()
        {
            Topology.MainInstance.Clear();
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            // The work folder sits beside data, so the window's default capture path resolves to
            // data/captured, as the first test asserts.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(dir, "work")).FullName;
            form = TestGraph.OpenWindow(() => new RecorderForm(), out ui);
            // This reads the private field settings by reflection; GetValue throws if the field is
            // renamed or removed.
            return (Settings)typeof(RecorderForm).GetField("settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Runs RecorderProgram.Start on its own thread as the Preview and Record buttons do, then Stop as the Stop button does.
        void Run(Settings settings, bool record, int milliseconds)
        {
            TestGraph.StartAndStop(form, settings, record, milliseconds);
        }

        string[] Recordings(Settings settings)
        {
            // When nothing has been recorded, as after a preview, the capture folder may not
            // exist, so an empty array is returned. The names are sorted so that the second
            // recording test can take Last as its newer run.
            return Directory.Exists(settings.CapturePath) ? Directory.GetDirectories(settings.CapturePath).OrderBy(d => d).ToArray() : new string[0];
        }

        [Fact]
        public void WindowOpensOnDataCapturedAndPreviewShowsImageAndDepth()
        {
            var settings = OpenRecorder();
            Assert.Equal(Path.Combine(dir, "data", "captured"), settings.CapturePath);
            Run(settings, false, 1500);

            // A preview creates no recording folder.
            Assert.Empty(Recordings(settings));
            // The frames reached the image panel and the depth panel, at the mode's size.
            foreach (var panel in new[] { Tuple.Create("videoPanel4", "Video"), Tuple.Create("videoPanel2", "Depth") })
            {
                var control = TestGraph.Field(form, panel.Item1);
                Assert.StartsWith(panel.Item2 + "\nFrame: ", (string)TestGraph.Field(control, "caption"));
                var texture = (VideoLib.OpenGL.Texture)TestGraph.Field(control, "texture");
                // The default mode gives 320x240 for both image and depth.
                Assert.Equal(new[] { 320, 240 }, new[] { texture.Width, texture.Height });
            }

            // A Stop that comes before the Preview's thread has begun the run still stops that run.
            Type program = typeof(RecorderForm).Assembly.GetType("RGBZcamera.Recorder.RecorderProgram");
            // Stop is invoked first, and the 200 ms sleep makes Start begin only afterwards, so
            // the window has to remember the early Stop.
            var stop = Task.Run(() => program.GetMethod("Stop").Invoke(null, new object[] { form }));
            Thread.Sleep(200);
            var start = Task.Run(() => program.GetMethod("Start").Invoke(null, new object[] { form, settings, false }));
            // If the early Stop were lost, Start would run on and this 5000 ms wait would fail;
            // stop.Wait then rethrows any exception Stop raised, wrapped in an AggregateException.
            Assert.True(start.Wait(5000), "Start did not return after Stop");
            stop.Wait();
        }

        [Fact]
        public void RecordRawWritesSettingsAndFramesThatRawSourceReads_AndRecordsAgainInAChangedMode()
        {
            var settings = OpenRecorder();
            settings.CaptureFormat = ImageFormat.RAW;
            Run(settings, true, 1000);

            string recording = Recordings(settings).Single();
            // The settings file records the sync mode the run used; here it must be Hardware.
            Assert.Contains("Sync Mode        : Hardware", File.ReadAllText(Path.Combine(recording, "_settings.txt")));
            var video = TestGraph.Load(recording, "video");
            var depth = TestGraph.Load(recording, "depth");
            Assert.InRange(video.Length, 5, 40);
            // Raw frame numbering starts at 0000.
            Assert.True(File.Exists(Path.Combine(recording, "video-0000.raw")));
            // The strides are 960 = 320 * 3 bytes for RGB24 video and 640 = 320 * 2 bytes for
            // Grey16 depth.
            Assert.All(video, f => Assert.Equal(new[] { 320, 240, 960, (int)PixelFormat.RGB24 }, new[] { f.Width, f.Height, f.Stride, (int)f.Format }));
            Assert.All(depth, f => Assert.Equal(new[] { 320, 240, 640, (int)PixelFormat.Grey16 }, new[] { f.Width, f.Height, f.Stride, (int)f.Format }));
            // Image and depth of one moment share their number (Stop may cut the last pair short).
            string[] videoNumbers = Numbers(recording, "video"), depthNumbers = Numbers(recording, "depth");
            // Only the first min(video, depth) numbers are compared; for example, 12 video and 11
            // depth files compare 11 pairs.
            int pairs = Math.Min(videoNumbers.Length, depthNumbers.Length);
            Assert.Equal(videoNumbers.Take(pairs), depthNumbers.Take(pairs));

            // After Stop a new run starts, here with IR and depth at 640x480, into a new folder.
            Thread.Sleep(1000);
            settings.Streams = Streams.IR | Streams.Depth;
            settings.IRMode = IRModes.RESOLUTION_640X480 | IRModes.FRAMERATE_30HZ;
            settings.DepthMode = DepthModes.RESOLUTION_640X480 | DepthModes.FRAMERATE_30HZ;
            Run(settings, true, 1000);

            // Two recording folders now exist, and the name order puts the new one last.
            recording = Recordings(settings).Last();
            // Streams no longer includes Image, so no video files are written.
            Assert.Empty(Directory.GetFiles(recording, "video-*"));
            Assert.NotEmpty(TestGraph.Load(recording, "ir"));
            // IR and depth at 640x480 are both Grey16, with a stride of 1280 = 640 * 2 bytes.
            Assert.All(TestGraph.Load(recording, "ir").Concat(TestGraph.Load(recording, "depth")),
                f => Assert.Equal(new[] { 640, 480, 1280, (int)PixelFormat.Grey16 }, new[] { f.Width, f.Height, f.Stride, (int)f.Format }));
        }

        [Fact]
        public void RecordPngWritesPicturesOfEveryStream()
        {
            var settings = OpenRecorder();
            settings.CaptureFormat = ImageFormat.PNG;
            settings.Streams = Streams.Image | Streams.IR | Streams.Depth;
            Run(settings, true, 1000);

            string recording = Recordings(settings).Single();
            // PNG recordings are checked through frame number 0001 of each stream.
            using (var video = new System.Drawing.Bitmap(Path.Combine(recording, "video-0001.png")))
            using (var ir = new System.Drawing.Bitmap(Path.Combine(recording, "ir-0001.png")))
            using (var depth = new System.Drawing.Bitmap(Path.Combine(recording, "depth-0001.png")))
            {
                Assert.Equal(new System.Drawing.Size(320, 240), video.Size);
                Assert.Equal(video.Size, ir.Size);
                Assert.Equal(video.Size, depth.Size);
                // The top-left corner of the simulated scene is the wall: RGB (0, 0, 128) and 2.5 m.
                Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 128).ToArgb(), video.GetPixel(0, 0).ToArgb());
                Assert.InRange(depth.GetPixel(0, 0).R, 62, 65);   // 2500 mm * 65536/10000 of 65535, in 8 bits
                // Depth is saved as grey, so its red and blue channels match.
                Assert.Equal(depth.GetPixel(0, 0).R, depth.GetPixel(0, 0).B);
            }
        }

        static string[] Numbers(string dir, string stream)
        {
            // Cutting off the stream name leaves the number and extension, for example
            // "-0003.raw", so the sorted lists of two streams can be compared item by item.
            return Directory.GetFiles(dir, stream + "-*.raw").Select(f => Path.GetFileName(f).Substring(stream.Length)).OrderBy(f => f).ToArray();
        }
    }
}
