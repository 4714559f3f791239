/*
 * Drives the recorder window with the FleaSR4000 capture source. Each test builds Settings,
 * previews or records for a fixed number of milliseconds through TestGraph.StartAndStop, then
 * checks either the display panels or the files written under a temp folder made for this test.
 * FleaSettings clears the shared Topology.MainInstance before each run, and Dispose clears it
 * again, closes any window opened on its UI thread and deletes the folder. The colour video is
 * 640x480 BGR24, and each of the three SR4000 images is 176x144 Grey16.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using RGBZcamera.Recorder;
using VideoLib;
using VideoLib.Frames;
using Xunit;

namespace RGBZcamera.Tests
{
    public class RecorderFleaTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so runs never see each other's recordings; the N
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "rgbz-flea-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only the preview test opens the window; elsewhere this stays null, so Dispose skips
        /// closing it and Run passes null to StartAndStop.
        /// </summary>
        RecorderForm form;
        Thread ui;

        public void Dispose()
        {
            if (form != null)
                TestGraph.CloseWindow(form, ui);
            // The topology is a shared static instance, so nodes left from this test would
            // otherwise join the next test's graph.
            Topology.MainInstance.Clear();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        Settings FleaSettings(ImageFormat format)
        {
            Topology.MainInstance.Clear();
            // CapturePath points at the test folder, so every recording lands in a subfolder of
            // dir; CaptureDisplay is off because only the preview test has panels to draw on.
            return new Settings { CaptureSource = VideoSource.FleaSR4000, CaptureFormat = format, CaptureDisplay = false, CapturePath = dir };
        }

        // Start on its own thread as Preview and Record do, then Stop as the Stop button does.
        string Run(Settings settings, bool record, int milliseconds)
        {
            TestGraph.StartAndStop(form, settings, record, milliseconds);
            // Single throws unless exactly one subfolder exists, so a test that records twice must
            // delete the first recording before the second run.
            return record ? Directory.GetDirectories(dir).Single() : null;
        }

        [Fact]
        public void PreviewShowsTheFleaVideoAndTheThreeSR4000Images()
        {
            form = TestGraph.OpenWindow(() => new RecorderForm(), out ui);
            var settings = FleaSettings(ImageFormat.RAW);
            settings.CaptureDisplay = true;
            Run(settings, false, 2000);

            // A preview writes nothing, so the capture folder is never even created.
            Assert.False(Directory.Exists(dir));
            // Each tuple holds the panel's field name, its caption prefix and its texture width:
            // 640 for the Flea video and 176 for each SR4000 image.
            foreach (var panel in new[] { Tuple.Create("videoPanel4", "Video", 640), Tuple.Create("videoPanel2", "Depth", 176),
                Tuple.Create("videoPanel1", "Amplitude", 176), Tuple.Create("videoPanel3", "Confidence", 176) })
            {
                var control = TestGraph.Field(form, panel.Item1);
                // A caption of the form name, newline, "Frame: " shows that frames reached that
                // panel.
                Assert.StartsWith(panel.Item2 + "\nFrame: ", (string)TestGraph.Field(control, "caption"));
                Assert.Equal(panel.Item3, ((VideoLib.OpenGL.Texture)TestGraph.Field(control, "texture")).Width);
            }
        }

        [Fact]
        public void RecordWritesFleaVideoAndSR4000ImagesInRawAndPng()
        {
            string raw = Run(FleaSettings(ImageFormat.RAW), true, 1000);
            Assert.Contains("Source           : FleaSR4000", File.ReadAllText(Path.Combine(raw, "_settings.txt")));
            // The video comes first: 640x480 with a stride of 1920 = 640 * 3 bytes of BGR24.
            var expected = new[] { 640, 480, 1920, (int)PixelFormat.BGR24 };
            foreach (var stream in new[] { "video", "depth", "amplitude", "confidence" })
            {
                var frames = TestGraph.Load(raw, stream);
                // One second of capture allows for a slow start: anything from 5 to 40 frames
                // passes.
                Assert.InRange(frames.Length, 5, 40);
                Assert.All(frames, f => Assert.Equal(expected, new[] { f.Width, f.Height, f.Stride, (int)f.Format }));
                // After the video pass the SR4000 streams are expected: 176x144 with a stride of
                // 352 = 176 * 2 bytes of Grey16.
                expected = new[] { 176, 144, 352, (int)PixelFormat.Grey16 };
            }
            // This keeps Single in the next Run from finding two folders.
            Directory.Delete(raw, true);

            string png = Run(FleaSettings(ImageFormat.PNG), true, 1000);
            // PNG recordings are checked through their frame numbered 0001 in each stream.
            foreach (var stream in new[] { "video", "depth", "amplitude", "confidence" })
                using (var image = new Bitmap(Path.Combine(png, stream + "-0001.png")))
                    Assert.Equal(stream == "video" ? new Size(640, 480) : new Size(176, 144), image.Size);
        }

        [Fact]
        public void FrameRateAndWidthChosenInTheGridReachTheCamera()
        {
            var settings = FleaSettings(ImageFormat.RAW);
            // These are the same property descriptors and converters a property grid uses, so
            // values go through the text a user would pick.
            var grid = TypeDescriptor.GetProperties(settings);
            var framerates = grid["Framerate"].Converter;
            Assert.Equal(new[] { "None", "1.875 fps", "3.75 fps", "7.5 fps", "15 fps" },
                framerates.GetStandardValues().Cast<object>().Select(framerates.ConvertToString));
            // The value is set through the converter from its display text, exactly as the grid
            // sets it.
            grid["Framerate"].SetValue(settings, framerates.ConvertFromString("1.875 fps"));
            grid["Width"].SetValue(settings, grid["Width"].Converter.ConvertFromString("320"));
            string recording = Run(settings, true, 1500);

            var video = TestGraph.Load(recording, "video");
            // At 1.875 fps, 1.5 s gives about 2 or 3 frames, so 1 to 4 is accepted.
            Assert.InRange(video.Length, 1, 4);
            Assert.All(video, f => Assert.Equal(new[] { 320, 240 }, new[] { f.Width, f.Height }));
            Directory.Delete(recording, true);

            // None leaves the camera in its own mode (640x480 at 15 fps)
            grid["Framerate"].SetValue(settings, framerates.ConvertFromString("None"));
            // The earlier recording was deleted, so Run's Single finds only this new folder.
            video = TestGraph.Load(Run(settings, true, 1000), "video");
            Assert.NotEmpty(video);
            Assert.All(video, f => Assert.Equal(640, f.Width));
        }
    }
}
