/*
 * Tests VideoLib's GPU filters and its on-screen video controls. Filter wraps a filter node
 * between a float TextureInput and TextureOutput with a FrameSink, runs the shared topology, and
 * returns one output frame per input. FloatFrame, Get and Set read and write float RGBA pixels at
 * 16 bytes each. The display tests show a WinForms form and read the control's pixels from the
 * screen, so Run pumps the message loop while the graph runs. The constructor clears the shared
 * topology, so each test starts with an empty graph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Vision;
using Xunit;
using Form = System.Windows.Forms.Form;
using Application = System.Windows.Forms.Application;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    /// <summary>GPU filters of VideoLib.OpenGL run on the OpenGLWorkQueue, and its video controls.</summary>
    public class OpenGLTests
    {
        public OpenGLTests()
        {
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Topology.MainInstance.Clear();
        }

        /// <summary>Runs the main topology to its end, keeping the forms responsive meanwhile.</summary>
        static void Run()
        {
            TestGraph.Run(Application.DoEvents);
            // One more pass handles paint messages posted by the last frames after the graph has
            // finished.
            Application.DoEvents();
        }

        /// <summary>Repaints the control and takes its pixels from the screen.</summary>
        static Bitmap Screenshot(System.Windows.Forms.Control control)
        {
            // Refresh repaints at once, so a state just set, such as StereoMode, is on screen
            // before the copy.
            control.Refresh();
            var shot = new Bitmap(control.Width, control.Height);
            using (var g = Graphics.FromImage(shot))
                g.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            return shot;
        }

        /// <summary>A 2x2 BGRA32 frame: red, green / blue, white.</summary>
        static BitmapFrame Quadrants()
        {
            var frame = new BitmapFrame(2, 2, PixelFormat.BGRA32);
            var bgra = new byte[] { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 255, 255, 255, 255 };
            Buffer.BlockCopy(bgra, 0, frame.Data, 0, 16);
            return frame;
        }

        /// <summary>Runs float RGBA frames through TextureInput -> filter -> TextureOutput.</summary>
        static List<BitmapFrame> Filter(Node filter, params BitmapFrame[] frames)
        {
            var sink = new FrameSink();
            // Rgba32f lets values outside 0..1, such as 47 or -23 in the LinearTransform test,
            // reach the filter unclamped.
            Topology.MainInstance.Connect(new FrameSource(frames), new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f },
                filter, new TextureOutput(PixelFormat.FloatRGBA), sink);
            Run();
            // Every input frame must produce exactly one output frame.
            Assert.Equal(frames.Length, sink.Frames.Count);
            return sink.Frames;
        }

        /// <summary>A float RGBA frame with value(x, y) in every channel (alpha 1).</summary>
        static BitmapFrame FloatFrame(int w, int h, Func<int, int, float> value, int seq = 0)
        {
            // Sequence numbers matter to tests that feed several frames, such as the exponential
            // average.
            var frame = new BitmapFrame(w, h, PixelFormat.FloatRGBA) { SequenceNumber = seq };
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Set(frame, x, y, new Vector4(value(x, y), value(x, y), value(x, y), 1));
            return frame;
        }

        static Vector4 Get(BitmapFrame f, int x, int y)
        {
            // Four floats per pixel. Rows start Stride bytes apart.
            int i = y * f.Stride + 16 * x;
            return new Vector4(BitConverter.ToSingle(f.Data, i), BitConverter.ToSingle(f.Data, i + 4),
                BitConverter.ToSingle(f.Data, i + 8), BitConverter.ToSingle(f.Data, i + 12));
        }

        static void Set(BitmapFrame f, int x, int y, Vector4 v)
        {
            int i = y * f.Stride + 16 * x;
            Buffer.BlockCopy(new[] { v.X, v.Y, v.Z, v.W }, 0, f.Data, i, 16);
        }

        [Fact]
        public void TextureInputOutputRoundTripKeepsBytesAndFloats()
        {
            var bgra = new BitmapFrame(5, 3, PixelFormat.BGRA32) { SequenceNumber = 7 };
            // Bytes get differing values, so a swapped channel or shifted row would change the
            // data compared below.
            for (int i = 0; i < bgra.Data.Length; i++) bgra.Data[i] = (byte)(i * 3);
            var sink = new FrameSink();
            Topology.MainInstance.Connect(new FrameSource(bgra), new TextureInput(), new TextureOutput(), sink);
            Run();
            Assert.Equal(PixelFormat.BGRA32, sink.Frames[0].Format);
            Assert.Equal(7, sink.Frames[0].SequenceNumber);
            // The whole data array must survive the GPU round trip, along with the format and the
            // sequence number.
            Assert.Equal(bgra.Data, sink.Frames[0].Data);
        }

        [Fact]
        public void LinearTransformAppliesFactorAndOffsetPerChannel()
        {
            var result = Filter(new LinearTransform { Factor = new Vector4(2, -1, 0.5f, 1), Offset = new Vector4(1, 0, 0.25f, -1) },
                FloatFrame(4, 3, (x, y) => x + 10 * y))[0];
            // Pixel (3, 2) holds 3 + 10 * 2 = 23 in R, G and B and 1 in alpha. That gives R 47, G
            // -23, B 11.75, and A 1 - 1 = 0.
            Assert.Equal(new Vector4(2 * 23 + 1, -23, 23 * 0.5f + 0.25f, 0), Get(result, 3, 2));
        }
        /// <summary>A step from 0.2 to 0.8 at x = 8 plus a fixed +-amplitude pattern.</summary>
        static BitmapFrame NoisyStep(float amplitude)
        {
            // (x * 7 + y * 13) % 5 - 2 runs from -2 to 2. After the float multiply and the
            // halving, the noise stays within +-amplitude. At (0, 0) it is -amplitude.
            return FloatFrame(16, 12, (x, y) => (x < 8 ? 0.2f : 0.8f) + amplitude * ((x * 7 + y * 13) % 5 - 2) / 2);
        }

        /// <summary>Spread of channel R over the 3x3 block at (x, y).</summary>
        static float Spread(BitmapFrame f, int x, int y)
        {
            // Reads x - 1..x + 1 and y - 1..y + 1, so callers keep at least one pixel from the
            // border.
            var v = from i in Enumerable.Range(-1, 3) from j in Enumerable.Range(-1, 3) select Get(f, x + i, y + j).X;
            return v.Max() - v.Min();
        }

        [Fact]
        public void BilateralFilterSmoothsFlatAreasAndKeepsHardEdges()
        {
            var input = NoisyStep(0.02f);
            // The noise of 0.02 is well below RangeSigma 0.1, while the step of 0.6 is six
            // RangeSigma.
            var result = Filter(new BilateralFilter { SpatialSigma = 2, RangeSigma = 0.1f }, input)[0];
            // Both flat halves must have their 3x3 spread cut to under a third.
            Assert.True(Spread(result, 3, 5) < Spread(input, 3, 5) / 3, "left area not smoothed");
            Assert.True(Spread(result, 12, 5) < Spread(input, 12, 5) / 3, "right area not smoothed");
            for (int y = 0; y < 12; y++)
            {
                // Columns 7 and 8 straddle the step. Each must stay within 0.03 of its own side's
                // level, so nothing leaks across the edge.
                Assert.InRange(Get(result, 7, y).X, 0.17f, 0.23f);
                Assert.InRange(Get(result, 8, y).X, 0.77f, 0.83f);
            }
        }

        [Fact]
        public void JointBilateralFilterTakesItsEdgesFromTheGuide()
        {
            // Noise as large as RangeSigma: only the clean guide lets it be smoothed away.
            var filter = new JointBilateralFilter { SpatialSigma = 2, RangeSigma = 0.1f };
            var sink = new FrameSink();
            var t = Topology.MainInstance;
            var rgba32f = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f;
            // The clean step (amplitude 0) goes to "edges" and the noisy one (amplitude 0.1) to
            // "values".
            t.Connect(new FrameSource(NoisyStep(0)), new TextureInput { InternalFormat = rgba32f }, filter["edges"]);
            t.Connect(new FrameSource(NoisyStep(0.1f)), new TextureInput { InternalFormat = rgba32f }, filter["values"]);
            t.Connect(filter, new TextureOutput(PixelFormat.FloatRGBA), sink);
            Run();
            var result = sink.Frames[0];
            // The spread must fall below 0.02 from a noise of +-0.1.
            Assert.True(Spread(result, 3, 5) < 0.02f, "left area not smoothed");
            Assert.True(Spread(result, 12, 5) < 0.02f, "right area not smoothed");
            Assert.InRange(Get(result, 7, 5).X, 0.15f, 0.25f);
            Assert.InRange(Get(result, 8, 5).X, 0.75f, 0.85f);
        }

        [Fact]
        public void GaussianBlurSpreadsAnImpulseAlikeAlongBothAxes()
        {
            // A unit impulse at (3, 5) in a 12x8 frame.
            var result = Filter(new GaussianBlur { Sigma = 1 }, FloatFrame(12, 8, (x, y) => x == 3 && y == 5 ? 1 : 0))[0];
            Assert.Equal(12, result.Width);
            Assert.Equal(8, result.Height);
            // With sigma 1, a neighbour at distance 1 has exp(-1/2) of the centre weight. The
            // diagonal neighbour, at squared distance 2, has exp(-1) = e * e.
            float centre = Get(result, 3, 5).X, e = (float)Math.Exp(-0.5);
            foreach (var p in new[] { Get(result, 2, 5), Get(result, 4, 5), Get(result, 3, 4), Get(result, 3, 6) })
                Assert.InRange(p.X / centre, e - 0.01f, e + 0.01f);
            Assert.InRange(Get(result, 4, 6).X / centre, e * e - 0.01f, e * e + 0.01f);
            float sum = 0;
            for (int y = 0; y < 8; y++) for (int x = 0; x < 12; x++) sum += Get(result, x, y).X;
            // The total stays 1 within 0.01, so the blur keeps the impulse's mass.
            Assert.InRange(sum, 0.99f, 1.01f);
        }

        [Fact]
        public void DownsamplingFilterPicksEveryFactorthPixelFromTheOffset()
        {
            // Factor 2 and offset 1 on a 9x7 frame keep x = 1, 3, 5, 7 and y = 1, 3, 5, giving 4x3
            // pixels.
            var result = Filter(new DownsamplingFilter { Factor = 2, SampleOffset = 1 }, FloatFrame(9, 7, (x, y) => x + 100 * y))[0];
            Assert.Equal(4, result.Width);
            Assert.Equal(3, result.Height);
            for (int j = 0; j < 3; j++)
                for (int i = 0; i < 4; i++)
                    Assert.Equal(1 + 2 * i + 100 * (1 + 2 * j), Get(result, i, j).X);
        }

        [Fact]
        public void UndistortFilterLeavesUndistortedImagesAndMovesPixelsByTheRadialModel()
        {
            // R holds the pixel's x, G its y, so the output shows where each pixel was sampled.
            Func<int, int, BitmapFrame> coords = (w, h) =>
            {
                // FloatFrame puts one value in every channel, so the pixels are then overwritten
                // with distinct x and y.
                var f = FloatFrame(w, h, (x, y) => 0);
                for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) Set(f, x, y, new Vector4(x, y, 0, 1));
                return f;
            };
            var camera = new IntrinsicParameters { F = 100, Cx = 31.5f, Cy = 23.5f };
            var input = coords(64, 48);
            // With no distortion coefficient set, every pixel must sample its own position within
            // 1e-3.
            var same = Filter(new UndistortFilter { Parameters = camera }, input)[0];
            for (int y = 0; y < 48; y++)
                for (int x = 0; x < 64; x++)
                    Assert.True((Get(same, x, y) - Get(input, x, y)).Length < 1e-3f, "moved at " + x + "," + y);

            // Clearing removes the first graph, so it does not run again alongside the second
            // filter.
            Topology.MainInstance.Clear();
            camera.K1 = 0.5f;
            var result = Filter(new UndistortFilter { Parameters = camera }, coords(64, 48))[0];
            // Output pixel (60, 10): normalised (0.285, -0.135), radial factor 1 + 0.5 r^2.
            float xn = 0.285f, yn = -0.135f, radial = 1 + 0.5f * (xn * xn + yn * yn);
            // The radial factor is 1 + 0.5 * 0.09945 = 1.0497. The sample point is x = 31.5 + 28.5
            // * 1.0497 = 61.42 and y = 23.5 - 13.5 * 1.0497 = 9.33, read back from R and G.
            var p = Get(result, 60, 10);
            Assert.InRange(p.X, 31.5f + 100 * xn * radial - 0.01f, 31.5f + 100 * xn * radial + 0.01f);
            Assert.InRange(p.Y, 23.5f + 100 * yn * radial - 0.01f, 23.5f + 100 * yn * radial + 0.01f);
        }

        [Fact]
        public void ExponentialAverageFilterBlendsSuccessiveFramesByWeight()
        {
            var results = Filter(new ExponentialAverageFilter { Weight = 0.25f },
                FloatFrame(4, 3, (x, y) => 0.2f, 0), FloatFrame(4, 3, (x, y) => 0.6f, 1), FloatFrame(4, 3, (x, y) => 0.6f, 2));
            // The first frame passes through unchanged at 0.2. Then 0.25 * 0.6 + 0.75 * 0.2 = 0.3,
            // and 0.25 * 0.6 + 0.75 * 0.3 = 0.375, so Weight goes to the new frame.
            Assert.Equal(0.2f, Get(results[0], 1, 1).X, 5);
            Assert.Equal(0.3f, Get(results[1], 1, 1).X, 5);
            Assert.Equal(0.375f, Get(results[2], 1, 1).X, 5);
        }
        [Fact]
        public void VideoDisplayShowsBitmapAndTextureFramesWithFactorOffsetAndChannels()
        {
            using (var form = new Form { ClientSize = new Size(80, 60) })
            {
                // With LinearInterpolation off, each source pixel shows as a flat block, so the
                // sampled points get exact colours.
                var control = new VideoControl { Dock = System.Windows.Forms.DockStyle.Fill, Background = Color.Black, ShowCaption = true, LinearInterpolation = false };
                form.Controls.Add(control);
                form.Show();
                Application.DoEvents();
                // Factor 0.5 and offset 0.25 map 0 to 0.25 (64) and 1 to 0.75 (191). RG shows only
                // the red and green channels and leaves blue at 0.
                var display = new VideoLib.OpenGL.VideoDisplay(control, "test")
                {
                    LimitDisplayRate = false, Factor = 0.5f, Offset = 0.25f, Display = DisplayOptions.RG
                };
                Topology.MainInstance.Connect(new FrameSource(Quadrants()), display);
                Run();
                // The 2x2 frame fills a centred 60x60 square; red shows as (0.75, 0.25, 0).
                var shot = Screenshot(control);
                // The 60x60 square spans c - 30..c + 30, so c - 40 falls on the black background.
                int c = control.Width / 2;
                Assert.Equal(Color.FromArgb(0, 0, 0), shot.GetPixel(c - 40, 30));
                Assert.Equal(Color.FromArgb(191, 64, 0), shot.GetPixel(c - 15, 20));
                Assert.Equal(Color.FromArgb(64, 191, 0), shot.GetPixel(c + 15, 20));
                // The blue quadrant shows as (64, 64, 0) because its blue channel is not shown.
                Assert.Equal(Color.FromArgb(64, 64, 0), shot.GetPixel(c - 15, 45));

                // TextureFrames from the OpenGL work queue, the blue channel as grey.
                Topology.MainInstance.Clear();
                // GreyB shows the blue channel as grey at factor 1, so green, with blue 0, turns
                // black and blue turns white.
                display = new VideoLib.OpenGL.VideoDisplay(control, "test") { LimitDisplayRate = false, Factor = 1, Offset = 0, Display = DisplayOptions.GreyB };
                Topology.MainInstance.Connect(new FrameSource(Quadrants()), new TextureInput(), display);
                Run();
                shot = Screenshot(control);
                Assert.Equal(Color.FromArgb(0, 0, 0), shot.GetPixel(c + 15, 20));
                Assert.Equal(Color.FromArgb(255, 255, 255), shot.GetPixel(c - 15, 45));
            }
        }
        /// <summary>
        /// A 2x2 BGRA frame of one colour.
        /// </summary>
        static BitmapFrame Plain(Color colour)
        {
            var frame = new BitmapFrame(2, 2, PixelFormat.BGRA32);
            for (int i = 0; i < 16; i += 4)
                Buffer.BlockCopy(new[] { colour.B, colour.G, colour.R, (byte)255 }, 0, frame.Data, i, 4);
            return frame;
        }

        static void AssertNear(Color expected, Color actual)
        {
            // A tolerance of 2 per channel absorbs rounding in blending and luma.
            Assert.True(Math.Abs(expected.R - actual.R) <= 2 && Math.Abs(expected.G - actual.G) <= 2 && Math.Abs(expected.B - actual.B) <= 2,
                string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void StereoVideoControlComposesThePairInEachStereoMode()
        {
            using (var form = new Form { ClientSize = new Size(80, 60) })
            {
                var control = new StereoVideoControl { Dock = System.Windows.Forms.DockStyle.Fill, Background = Color.Black };
                form.Controls.Add(control);
                form.Show();
                Application.DoEvents();
                var display = new VideoLib.Sinks.StereoVideoDisplay(control, "stereo");
                // Left is (200, 100, 50) and right is (20, 40, 240).
                Color left = Color.FromArgb(200, 100, 50), right = Color.FromArgb(20, 40, 240);
                Topology.MainInstance.Connect(new FrameSource(Plain(left)), display["inL"]);
                Topology.MainInstance.Connect(new FrameSource(Plain(right)), display["inR"]);
                Run();

                int x = control.Width / 2, y = 30;
                // Interlacing parity is taken from the screen row under the sample, not from the
                // control's own row.
                bool evenRow = (control.PointToScreen(Point.Empty).Y + y) % 2 == 0;
                var expected = new Dictionary<StereoMode, Color>
                {
                    { StereoMode.FullColourAnaglyphRedCyan, Color.FromArgb(200, 40, 240) },
                    { StereoMode.GreyAnaglyphRedCyan, Color.FromArgb(124, 57, 57) },
                    { StereoMode.LeftOnly, left },
                    { StereoMode.RightOnly, right },
                    { StereoMode.LeftOnly | StereoMode.SwapViews, right },
                    { StereoMode.Overlay, Color.FromArgb(110, 70, 145) },
                    { StereoMode.RowInterlacedEven, evenRow ? left : right },
                    { StereoMode.RowInterlacedOdd, evenRow ? right : left },
                };
                foreach (var mode in expected)
                {
                    control.StereoMode = mode.Key;
                    var shot = Screenshot(control);
                    AssertNear(mode.Value, shot.GetPixel(x, y));
                    // Where the mode shares a flag bit with RowInterlacedEven, the row below must
                    // show the other view.
                    if ((mode.Key & StereoMode.RowInterlacedEven) != 0)
                        AssertNear(mode.Value == left ? right : left, shot.GetPixel(x, y + 1));
                }
            }
        }
    }
}
