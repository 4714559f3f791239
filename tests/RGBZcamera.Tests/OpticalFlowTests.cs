/*
 * Tests the GPU optical flow and the nodes that use a flow field: the warper, the morpher and two
 * visualisers. Texture defines a smooth grey pattern that can be shifted by any (dx, dy). Image
 * renders it as BGRA, and Flow builds constant flow frames. ComputeFlow feeds the flow filter
 * pairs of consecutive frames the way the renderer does. ErrorTo scores an output against a
 * shifted pattern, away from the borders. One test drives the OpticalFlow class directly in its
 * own GL context instead of through the graph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Filters;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.OpenGL.OpticalFlow;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    public class OpticalFlowTests
    {
        const int W = 64, H = 48;

        public OpticalFlowTests()
        {
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });
            Topology.MainInstance.Clear();
        }

        /// <summary>Grey texture whose content is moved by (dx, dy) pixels (rows top first).</summary>
        static double Texture(double x, double y, double dx, double dy)
        {
            // Shifting the sample point back moves the content by +(dx, dy): the shifted image at
            // (x, y) shows what the unshifted one has at (x - dx, y - dy).
            x -= dx; y -= dy;
            // The amplitudes sum to 115, so the value stays within 13..243 and fits a byte.
            return 128 + 45 * Math.Sin(0.35 * x + 0.22 * y) + 40 * Math.Sin(-0.18 * x + 0.4 * y + 1) + 30 * Math.Cos(0.27 * x - 0.31 * y);
        }

        static BitmapFrame Image(double dx, double dy, int number, int width = W, int height = H)
        {
            var frame = new BitmapFrame(width, height, PixelFormat.BGRA32) { SequenceNumber = number };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 4; c++)
                        frame.Data[y * frame.Stride + 4 * x + c] = c == 3 ? (byte)255 : (byte)Texture(x, y, dx, dy);
            return frame;
        }

        /// <summary>A flow frame of constant (u, v, u, v).</summary>
        static BitmapFrame Flow(float u, float v, int number)
        {
            var frame = new BitmapFrame(W, H, PixelFormat.FloatRGBA) { SequenceNumber = number };
            for (int i = 0; i < W * H; i++)
                Buffer.BlockCopy(new[] { u, v, u, v }, 0, frame.Data, 16 * i, 16);
            return frame;
        }

        static float Float(BitmapFrame frame, int x, int y, int c)
        {
            return BitConverter.ToSingle(frame.Data, y * frame.Stride + 16 * x + 4 * c);
        }

        static int Byte(BitmapFrame frame, int x, int y, int c)
        {
            return frame.Data[y * frame.Stride + 4 * x + c];
        }

        /// <summary>Mean absolute difference of the blue channel to the texture moved by (dx, dy), inside a margin of 10 pixels.</summary>
        static double ErrorTo(BitmapFrame frame, double dx, double dy)
        {
            double sum = 0; int n = 0;
            for (int y = 10; y < H - 10; y++)
                for (int x = 10; x < W - 10; x++, n++)
                    sum += Math.Abs(Byte(frame, x, y, 0) - (byte)Texture(x, y, dx, dy));
            return sum / n;
        }

        /// <summary>Runs the flow filter as the renderer joins it: in0 gets the stream delayed by one frame, in1 the current frame.</summary>
        static List<BitmapFrame> ComputeFlow(OpticalFlowFilter flowFilter, params BitmapFrame[] images)
        {
            var topology = Topology.MainInstance;
            var video = topology.Connect(new FrameSource(images), new TextureInput());
            // DuplicateFirst pairs the first frame with itself, so it gets a zero flow and every
            // input frame yields one flow frame.
            topology.Connect(video, new DelayFilter(1) { DuplicateFirst = true }, flowFilter["in0"]);
            topology.Connect(video, flowFilter["in1"]);
            var sink = new FrameSink();
            topology.Connect(flowFilter, new TextureOutput(PixelFormat.FloatRGBA), sink);
            TestGraph.Run();
            return sink.Frames;
        }

        [Fact]
        public void OpticalFlowFilterFindsTheShiftBetweenConsecutiveFrames()
        {
            // Two frames, the second shifted by (2, 1).
            var flows = ComputeFlow(new OpticalFlowFilter { CoarseLevel = 3, Iterations = 10 }, Image(0, 0, 0), Image(2, 1, 1));

            Assert.Equal(2, flows.Count);
            // (u, v, u, v) in pixels along x and the rows: content moved by (2, 1) gives (2, 1).
            foreach (var expected in new[] { new { Frame = flows[0], U = 0.0, V = 0.0 }, new { Frame = flows[1], U = 2.0, V = 1.0 } })
            {
                double u = 0, v = 0; int n = 0;
                for (int y = 12; y < H - 12; y++)
                    for (int x = 12; x < W - 12; x++, n++)
                    {
                        u += Float(expected.Frame, x, y, 0); v += Float(expected.Frame, x, y, 1);
                        // The third and fourth channels must repeat u and v exactly.
                        Assert.Equal(Float(expected.Frame, x, y, 0), Float(expected.Frame, x, y, 2));
                        Assert.Equal(Float(expected.Frame, x, y, 1), Float(expected.Frame, x, y, 3));
                    }
                // The mean over the area inside a 12-pixel margin must lie within 0.25 px of the
                // shift.
                Assert.InRange(u / n, expected.U - 0.25, expected.U + 0.25);
                Assert.InRange(v / n, expected.V - 0.25, expected.V + 0.25);
            }
        }

        [Fact]
        public void OpticalFlowFilterTakesAFineLevelAboveTheDefaultCoarseLevel()
        {
            // Levels are checked against each other as they are set: FineLevel 5 needs CoarseLevel 6 set first.
            var flows = ComputeFlow(new OpticalFlowFilter { FineLevel = 5, CoarseLevel = 6, LevelOffset = 0, Iterations = 2 }, Image(0, 0, 0, 128, 64));

            // A single frame is paired with itself and still gives exactly one flow, at the
            // input's full width.
            Assert.Equal(1, flows.Count);
            Assert.Equal(128, flows[0].Width);
        }

        [Fact]
        public void RenderAfterComputeUsesItsOwnFlowAndTheNewAlpha()
        {
            // OpticalFlow is called directly here, so the test makes its own window and context,
            // makes it current, and loads the GL entry points.
            using (var window = new OpenTK.NativeWindow())
            using (var context = new OpenTK.Graphics.GraphicsContext(OpenTK.Graphics.GraphicsMode.Default, window.WindowInfo))
            {
                context.MakeCurrent(window.WindowInfo);
                context.LoadAll();
                var flow = new OpticalFlow { CoarseLevel = 3, Iterations = 10 };
                // Init sizes the flow for W x H before any Compute or Render.
                flow.Init(W, H);
                // Each frame becomes a texture id: image 1 is shifted by (2, 1), image 2 by (-2,
                // 0).
                var images = new[] { Image(0, 0, 0), Image(2, 1, 1), Image(-2, 0, 2) }.Select(f => new Texture(f).Create(f)).ToArray();
                var result = new Texture(W, H) { InternalFormat = PixelInternalFormat.Rgba32f };
                result.Alloc();
                Func<int, float> meanU = id =>
                {
                    // Reads the texture back as float RGBA and averages u inside a 12-pixel
                    // margin.
                    var frame = new Texture(id).ReadFrame(PixelFormat.FloatRGBA);
                    float sum = 0; int n = 0;
                    for (int y = 12; y < H - 12; y++)
                        for (int x = 12; x < W - 12; x++, n++)
                            sum += Float(frame, x, y, 0);
                    return sum / n;
                };

                // Flow from image 0 to image 1 goes into the caller's result texture, so its mean
                // u is about 2.
                flow.Compute(images[0], images[1], result);
                // Render takes images 0 and 2, whose shift of -2 gives a mean u near -2.
                flow.Render(0.5f, new[] { images[0], images[2] });
                // the caller's flow stays; Render's flow is the one GetFlowTexture gives
                Assert.InRange(meanU(result), 1.75, 2.25);
                Assert.InRange(meanU(flow.GetFlowTexture(0)), -2.25, -1.75);

                // a very stiff smoothness term barely moves the flow from 0 in 10 iterations
                flow.Alpha = 1e5f;
                flow.Render(0.5f, new[] { images[0], images[2] });
                Assert.InRange(meanU(flow.GetFlowTexture(0)), -0.5, 0.5);
            }
        }

        [Fact]
        public void FlowWarperWarpsTheSecondImageBackOntoTheFirst()
        {
            var topology = Topology.MainInstance;
            // Image and flow are both (3, 2). The output must match the unshifted pattern, as
            // sampling the image 3 px right and 2 px down would give.
            var warper = new FlowWarper { WarpDirection = WarpDirection.TargetInterpolate };
            topology.Connect(new FrameSource(Image(3, 2, 0)), new TextureInput(), warper["image"]);
            topology.Connect(new FrameSource(Flow(3, 2, 0)), new TextureInput { InternalFormat = PixelInternalFormat.Rgba32f }, warper["flow"]);
            var sink = new FrameSink();
            topology.Connect(warper, new TextureOutput(PixelFormat.BGRA32), sink);
            TestGraph.Run();

            Assert.True(ErrorTo(sink.Frames[0], 0, 0) < 2, "warped image differs from the first: " + ErrorTo(sink.Frames[0], 0, 0));
            // The output must also differ clearly from the shifted input, so the warp did move the
            // content.
            Assert.True(ErrorTo(sink.Frames[0], 3, 2) > 10);
        }

        [Fact]
        public void FlowMorpherMakesTheInBetweenFrame()
        {
            var topology = Topology.MainInstance;
            // Halfway along a (4, 2) flow, the result must match the pattern shifted by (2, 1).
            var morpher = new FlowMorpher { Value = 0.5f };
            topology.Connect(new FrameSource(Image(0, 0, 0)), new TextureInput(), morpher["source"]);
            topology.Connect(new FrameSource(Image(4, 2, 0)), new TextureInput(), morpher["target"]);
            topology.Connect(new FrameSource(Flow(4, 2, 0)), new TextureInput { InternalFormat = PixelInternalFormat.Rgba32f }, morpher["flow"]);
            var sink = new FrameSink();
            topology.Connect(morpher, new TextureOutput(PixelFormat.BGRA32), sink);
            TestGraph.Run();

            Assert.True(ErrorTo(sink.Frames[0], 2, 1) < 2, "morph differs from the in-between frame: " + ErrorTo(sink.Frames[0], 2, 1));
        }

        [Fact]
        public void FlowVisualiserDrawsArrowsOverTheImage()
        {
            var topology = Topology.MainInstance;
            // A constant flow of 4 px along x with red arrows over the grey image.
            var visualiser = new FlowVisualiser { Width = W, Height = H, ArrowColor = Color.Red };
            topology.Connect(new FrameSource(Flow(4, 0, 0)), new TextureInput { InternalFormat = PixelInternalFormat.Rgba32f }, visualiser["flow"]);
            topology.Connect(new FrameSource(Image(0, 0, 0)), new TextureInput(), visualiser["image"]);
            var sink = new FrameSink();
            topology.Connect(visualiser, new TextureOutput(PixelFormat.BGRA32), sink);
            TestGraph.Run();

            var frame = sink.Frames[0];
            // Arrows start on the grid (4 + 8i, 4 + 8j) and are 4 pixels long along x: the rest shows the image.
            int red = 0;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // The image is grey, so red exceeding green by more than 50 marks an arrow
                    // pixel.
                    bool arrow = Byte(frame, x, y, 2) - Byte(frame, x, y, 1) > 50;
                    if (arrow) red++;
                    // Rows 0 and 7 of every 8-row band lie off the arrow rows, so their green must
                    // still match the image within 3.
                    if (y % 8 == 0 || y % 8 == 7)
                        Assert.True(!arrow && Math.Abs(Byte(frame, x, y, 1) - (byte)Texture(x, y, 0, 0)) < 3, string.Format("pixel {0},{1}", x, y));
                }
            // The 64x48 frame holds 8x6 grid points, and each arrow must light at least 3 pixels:
            // 144 in all.
            Assert.True(red >= 8 * 6 * 3, "red pixels: " + red);
        }

        [Fact]
        public void TraceVisualiserDrawsTracesThatFollowTheMotion()
        {
            // content moving by (2, 1) a frame, its flow from the GPU flow filter
            var topology = Topology.MainInstance;
            // GridSize 16 puts trace points at (8 + 16i, 8 + 16j), 4x3 of them.
            var visualiser = new TraceVisualiser { Width = W, Height = H, GridSize = 16, LineColor = Color.White };
            var video = topology.Connect(new FrameSource(Image(0, 0, 0), Image(2, 1, 1), Image(4, 2, 2)), new TextureInput());
            var flowFilter = new OpticalFlowFilter { CoarseLevel = 3, Iterations = 10 };
            topology.Connect(video, new DelayFilter(1) { DuplicateFirst = true }, flowFilter["in0"]);
            topology.Connect(video, flowFilter["in1"]);
            // The visualiser takes bitmap frames, so flow and image both leave the GPU through
            // TextureOutput, and its output goes to the sink directly.
            topology.Connect(flowFilter, new TextureOutput(PixelFormat.FloatRGBA), visualiser["flow"]);
            topology.Connect(video, new TextureOutput(PixelFormat.BGRA32), visualiser["image"]);
            var sink = new FrameSink();
            topology.Connect(visualiser, sink);
            TestGraph.Run();

            Assert.Equal(3, sink.Frames.Count);
            // every grid point's segment is drawn in full, then faded by FadeFactor, whatever GL state the flow filter left
            Func<int, int, int, int> green = (f, x, y) => sink.Frames[f].Data[y * sink.Frames[f].Stride + 3 * x + 1];
            for (int y = 8; y < H; y += 16)
                for (int x = 8; x < W; x += 16)
                {
                    Assert.InRange(green(1, x, y), 150, 255);
                    // Frame 2 must hold 85% to 95% of frame 1's brightness at each grid point.
                    Assert.InRange(green(2, x, y), 0.85 * green(1, x, y), 0.95 * green(1, x, y));
                }
            // Centroid of the lit pixels around the first grid point (8, 8): the next frame adds a segment of (2, 1) further on.
            var centroids = new List<PointF>();
            // Frame 0 is skipped, since its flow pairs the first image with itself and is zero.
            foreach (var frame in sink.Frames.Skip(1))
            {
                double sx = 0, sy = 0, sw = 0;
                // The 16x16 block at the top left contains the first grid point (8, 8) and its
                // trace.
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                    {
                        double w = frame.Data[y * frame.Stride + 3 * x + 1];
                        sx += w * x; sy += w * y; sw += w;
                    }
                centroids.Add(new PointF((float)(sx / sw), (float)(sy / sw)));
            }
            // The centroid must move by about half the new segment, one of (2, 1), since the old
            // segment stays lit.
            Assert.InRange(centroids[1].X - centroids[0].X, 0.5, 2.5);
            Assert.InRange(centroids[1].Y - centroids[0].Y, 0.25, 1.25);
        }
    }
}
