/*
 * Drives the renderer window over a small generated data set. MakeDataSet writes three frames of
 * colour PNG and raw Grey16 depth, plus a _config.ini, under data/input/sample. OpenForm starts
 * the window from the folder that holds data/. Run invokes RendererProgram.Start by reflection on
 * a worker thread, waits until the window's StyleSelector is set, and picks a style by checking a
 * radio button on the UI thread. The run must then end by itself within three minutes and raise no
 * exception. Tests check the source list, the saved pictures under data/results and the cache
 * under data/output.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RGBZcamera.Library.Config;
using RGBZcamera.Renderer;
using VideoLib;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    public class RendererTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "rgbz-renderer-" + Guid.NewGuid().ToString("N"));
        readonly string oldDirectory = Environment.CurrentDirectory;
        RendererForm form;
        Thread ui;

        public void Dispose()
        {
            CloseForm();
            Environment.CurrentDirectory = oldDirectory;
            Topology.MainInstance.Clear();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// The folder holding this config is the data set's folder, which MakeDataSet creates.
        /// </summary>
        string Ini { get { return Path.Combine(dir, "data", "input", "sample", "_config.ini"); } }

        // data/input/sample: 3 frames of 64x48 colour PNG and Grey16 depth in mm, a red box (1.2 m) moving before a wall (2 m).
        void MakeDataSet()
        {
            string set = Directory.CreateDirectory(Path.GetDirectoryName(Ini)).FullName;
            for (int f = 0; f < 3; f++)
            {
                var depth = new byte[64 * 48 * 2];
                using (var video = new Bitmap(64, 48, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    for (int y = 0; y < 48; y++)
                        for (int x = 0; x < 64; x++)
                        {
                            // The box is 20x20 pixels and moves 4 pixels right per frame: x 16..35
                            // in frame 0 and x 24..43 in frame 2, always at y 14..33.
                            bool box = x >= 16 + 4 * f && x < 36 + 4 * f && y >= 14 && y < 34;
                            // The wall gradient stays within a byte: red x * 4 reaches at most 252
                            // and green y * 5 at most 235.
                            video.SetPixel(x, y, box ? Color.FromArgb(220, 40, 40) : Color.FromArgb(x * 4, y * 5, 160));
                            // Each depth value is a 16-bit millimetre count in BitConverter's byte
                            // order, at byte offset 2 * (y * 64 + x).
                            BitConverter.GetBytes((ushort)(box ? 1200 : 2000)).CopyTo(depth, 2 * (y * 64 + x));
                        }
                    video.Save(Path.Combine(set, string.Format("video-{0:D4}.png", f)));
                }
                using (var writer = new BinaryWriter(File.Create(Path.Combine(set, string.Format("depth-{0:D4}.raw", f)))))
                {
                    // The raw frame header is a length-prefixed string, then 1u, width, height,
                    // pixel format and a stride of 128 = 64 * 2 bytes, followed by the depth
                    // bytes.
                    writer.Write("BitmapFrame"); writer.Write(1u); writer.Write(64); writer.Write(48);
                    writer.Write((uint)PixelFormat.Grey16); writer.Write(128); writer.Write(depth);
                }
            }
            // Both cameras get fc 56 and cc at the image centre (32, 24); every other entry is
            // zero.
            string calib = "fc = 56\ncc = 32, 24\nkc = 0, 0, 0, 0, 0\ntc = 0, 0, 0\nomc = 0, 0, 0\n";
            // The filename patterns and the frame range 0..2 match the three files of each stream
            // written above.
            File.WriteAllText(Ini, "[General]\nSensorType = Kinect\n[Video]\nFilenames = video-{0:D4}.png\nFirstFrame = 0\nLastFrame = 2\n" +
                "[Depth]\nFilenames = depth-{0:D4}.raw\nFirstFrame = 0\nLastFrame = 2\n[VideoCalib]\n" + calib + "[DepthCalib]\n" + calib +
                "[Flow]\nCoarseLevel = 3\nIterations = 3\n");
        }

        // Opens the renderer's window from the folder holding data/, as the README starts the program.
        void OpenForm()
        {
            Topology.MainInstance.Clear();
            // The parent of data is dir, which becomes the current directory the window searches
            // from.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(dir, "data")).Parent.FullName;
            form = TestGraph.OpenWindow(() => new RendererForm(), out ui);
        }

        void CloseForm()
        {
            // Returning here when no window is open lets Dispose call this after a test has
            // already closed the form.
            if (form == null) return;
            TestGraph.CloseWindow(form, ui);
            form = null;
        }

        T Control<T>(string name) { return (T)TestGraph.Field(form, name); }

        // Runs RendererProgram.Start on its own thread as the Start button does, choosing the style as its button does
        // once the graph has its switch; asserts that the run ends by itself.
        void Run(RendererSettings settings, string styleButton)
        {
            Type program = typeof(RendererForm).Assembly.GetType("RGBZcamera.Renderer.RendererProgram");
            Exception error = null;
            // The wait below must see the switch made by this run, not one left from an earlier
            // run.
            form.StyleSelector = null;
            var start = new Thread(() =>
            {
                // Reflection wraps exceptions thrown by Start in a TargetInvocationException; the
                // inner exception is kept and asserted null after the join.
                try { program.GetMethod("Start").Invoke(null, new object[] { form, settings }); }
                catch (TargetInvocationException e) { error = e.InnerException; }
            });
            start.Start();
            while (form.StyleSelector == null && start.IsAlive) Thread.Sleep(1);
            // Controls may only be changed on the UI thread, so the check goes through
            // form.Invoke.
            form.Invoke((Action)(() => Control<RadioButton>(styleButton).Checked = true));
            // The run has 180000 ms to end by itself.
            Assert.True(start.Join(180000), "the run did not end by itself");
            Assert.Null(error);
        }

        static void AssertPictures(string folder, string pattern)
        {
            for (int f = 0; f < 3; f++)
                using (var picture = new Bitmap(Path.Combine(folder, string.Format(pattern, f))))
                {
                    Assert.Equal(new Size(64, 48), picture.Size);
                    // More than 10 distinct colours rules out a blank or single-tone picture.
                    var colours = Enumerable.Range(0, 64 * 48).Select(i => picture.GetPixel(i % 64, i / 64).ToArgb()).Distinct().Count();
                    Assert.True(colours > 10, "a flat picture");
                }
        }

        [Fact]
        public void VideoSourceListShowsNoVideosUntilADataSetIsThere_ThenItsFrameCount()
        {
            OpenForm();   // data/ without input/, as a fresh or recorder-only data folder is
            var list = Control<ComboBox>("videoSourceComboBox");
            // The combo box text is read on the UI thread as well.
            Assert.Equal("No videos found.", form.Invoke((Func<string>)(() => list.Text)));
            Assert.False(Control<Button>("startVideoButton").Enabled);
            CloseForm();

            MakeDataSet();
            OpenForm();
            list = Control<ComboBox>("videoSourceComboBox");
            Assert.Equal("sample (3 frames)", form.Invoke((Func<string>)(() => list.Text)));
            Assert.True(Control<Button>("startVideoButton").Enabled);
            // The cache checkbox stays disabled while no processed frames exist.
            Assert.False(Control<CheckBox>("fromCacheCheckBox").Enabled);
        }

        [Fact]
        public void SaveRenderingsWritesTheSelectedStylesPicturesAndTheRunEndsByItself()
        {
            MakeDataSet();
            OpenForm();
            Run(new RendererSettings(new ConfigReader(Ini)) { SaveRenderings = true, DisplayRenderings = false }, "backgroundRadioButton");

            string results = Path.Combine(dir, "data", "results", "sample");
            // Only the chosen style's folder is written.
            Assert.Equal(new[] { "background-segmentation" }, Directory.GetDirectories(results).Select(Path.GetFileName));
            AssertPictures(Path.Combine(results, "background-segmentation"), "foreground-{0:D4}.png");
        }

        [Fact]
        public void CacheRunWritesProcessedFrames_AndACachedRunDrawsStrokesWithItsOwnFlow()
        {
            MakeDataSet();
            OpenForm();
            Run(new RendererSettings(new ConfigReader(Ini)) { ToCache = true, DisplayRenderings = false }, "abstractionRadioButton");

            string processed = Path.Combine(dir, "data", "output", "sample", "processed");
            // Both streams are cached as frames 0000 to 0002, and ordinal sorting puts depth
            // before video.
            Assert.Equal(new[] { "depth-0000.raw", "depth-0001.raw", "depth-0002.raw", "video-0000.raw", "video-0001.raw", "video-0002.raw" },
                Directory.GetFiles(processed).Select(Path.GetFileName).OrderBy(f => f));
            var video = TestGraph.Load(processed, "video");
            Assert.All(video, f => Assert.Equal(new[] { 64, 48, (int)PixelFormat.RGBA32 }, new[] { f.Width, f.Height, (int)f.Format }));
            // Processed depth is stored as half-float RGBA with alpha.
            Assert.All(TestGraph.Load(processed, "depth"), f => Assert.Equal((int)(PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha), (int)f.Format));
            CloseForm();

            OpenForm();
            // Once processed frames exist, the list marks the set as cached and enables the cache
            // checkbox.
            Assert.Equal("sample (3 frames, cached)", form.Invoke((Func<string>)(() => Control<ComboBox>("videoSourceComboBox").Text)));
            Assert.True(Control<CheckBox>("fromCacheCheckBox").Enabled);
            Run(new RendererSettings(new ConfigReader(Ini)) { FromCache = true, SaveRenderings = true, DisplayRenderings = false }, "hatchingRadioButton");
            // The hatching style saves its pictures under strokes.
            AssertPictures(Path.Combine(dir, "data", "results", "sample", "strokes"), "strokes-{0:D4}.png");

            // With both cache options the chain runs again, its flow going through the switch.
            Run(new RendererSettings(new ConfigReader(Ini)) { ToCache = true, FromCache = true, DisplayRenderings = false }, "hatchingRadioButton");
        }
    }
}
