/*
 * Checks each rendering style of RGBZcamera.Library on synthetic 64x48 frames. Colour draws a dark
 * reddish box over a grey wall that brightens to the right, and Points gives camera-space points
 * for a box at depth boxZ before a wall at depth 1, back-projected with focal length F about the
 * image centre. Run connects frame sources through texture inputs to named pins of nodes already
 * in the shared Topology.MainInstance, attaches read-back sinks and runs the graph. Tests then
 * read pixels through Px and Grey at the box centre (32, 24), its left edge (20, 24) and the wall
 * (5, y).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using RGBZcamera.Library;
using RGBZcamera.Library.AbstractedLines;
using RGBZcamera.Library.Hatching;
using RGBZcamera.Library.XToon;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Vision;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    /// <summary>The rendering styles of RGBZcamera.Library on a dark near box (z = boxZ) in front of a light wall (z = 1 m).</summary>
    public class StyleTests
    {
        /// <summary>
        /// W and H are the frame size, and F is the focal length in pixels shared by Points and the
        /// stereo intrinsics.
        /// </summary>
        const int W = 64, H = 48;
        const float F = 60;

        public StyleTests()
        {
            // xUnit builds a new instance for every test, so OpenTK is initialised and the shared
            // topology is cleared before each one.
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Topology.MainInstance.Clear();
        }

        /// <summary>
        /// The box spans x 20..43 and y 14..33, 24x20 pixels centred on (32, 24).
        /// </summary>
        static bool InBox(int x, int y) { return x >= 20 && x < 44 && y >= 14 && y < 34; }

        static BitmapFrame Points(float boxZ, int seq = 0)
        {
            var f = new BitmapFrame(W, H, PixelFormat.FloatRGBA) { SequenceNumber = seq };
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float z = InBox(x, y) ? boxZ : 1;
                    // Pixel (x, y) at depth z becomes ((x - 32) / 60 * z, (y - 24) / 60 * z, z);
                    // the wall pixel (5, 24), for example, becomes (-0.45, 0, 1).
                    var p = new Vector3((x - W / 2f) / F * z, (y - H / 2f) / F * z, z);
                    // Each pixel takes 16 bytes: X, Y, Z and the point's distance from the origin.
                    Buffer.BlockCopy(new[] { p.X, p.Y, p.Z, p.Length }, 0, f.Data, y * f.Stride + 16 * x, 16);
                }
            return f;
        }

        static BitmapFrame Colour(int seq = 0)
        {
            var f = new BitmapFrame(W, H, PixelFormat.BGRA32) { SequenceNumber = seq };
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    bool box = InBox(x, y);
                    byte wall = (byte)(120 + 2 * x);
                    // Bytes are in BGRA order, so the box is R 170, G 60, B 30; the wall is grey
                    // 120 + 2x, for example 130 at x = 5 and 246 at x = 63.
                    Buffer.BlockCopy(new byte[] { (byte)(box ? 30 : wall), (byte)(box ? 60 : wall), (byte)(box ? 170 : wall), 255 }, 0, f.Data, y * f.Stride + 4 * x, 4);
                }
            return f;
        }

        static TextureInput Input(bool points)
        {
            // Points are uploaded as 32-bit float RGBA so that negative or metric values such as
            // -0.45 keep their float value; colour uses TextureInput's default format.
            return points ? new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f } : new TextureInput();
        }

        /// <summary>Connects colour and points sources to the named pins; each output pin goes to a sink.</summary>
        static List<FrameSink> Run(string colourPin, string pointsPin, IEnumerable<Frame> colour, IEnumerable<Frame> points, params OutputPin[] outputs)
        {
            var topology = Topology.MainInstance;
            // The target node must already be in the topology's node list, and First throws if no
            // node has a pin of that name. A null pin name skips the wiring for tests that connect
            // their own sources.
            if (colourPin != null) topology.Connect(new FrameSource(colour), Input(false), topology.Nodes.OfType<Node>().First(n => n.InputPins.ContainsKey(colourPin))[colourPin]);
            if (pointsPin != null) topology.Connect(new FrameSource(points), Input(true), topology.Nodes.OfType<Node>().First(n => n.InputPins.ContainsKey(pointsPin))[pointsPin]);
            // One sink is returned per output pin, in the order the pins were given.
            var sinks = TestGraph.ReadBack(outputs);
            TestGraph.Run();
            return sinks;
        }

        /// <summary>BGRA bytes of a pixel as (r, g, b, a).</summary>
        static int[] Px(BitmapFrame f, int x, int y)
        {
            int i = y * f.Stride + 4 * x;
            // The BGRA bytes are reordered to r, g, b, a.
            return new int[] { f.Data[i + 2], f.Data[i + 1], f.Data[i], f.Data[i + 3] };
        }

        /// <summary>
        /// Each channel may differ by up to 2. Zip stops at the shorter array, so a three-value rgb
        /// leaves the pixel's alpha unchecked.
        /// </summary>
        static bool Near(int[] rgb, int[] pixel) { return rgb.Zip(pixel, (a, b) => Math.Abs(a - b) <= 2).All(x => x); }

        /// <summary>
        /// Grey is the plain mean of r, g and b.
        /// </summary>
        static double Grey(BitmapFrame f, int x, int y) { var p = Px(f, x, y); return (p[0] + p[1] + p[2]) / 3.0; }

        [Fact]
        public void AbstractedLinesDrawDarkLinesAtTheBoxEdges()
        {
            var lines = new AbstractedLinesFilter { Sigma = 2, LineWidth = 3 };
            var result = Run("colour", "points", new[] { Colour() }, new[] { Points(0.6f) }, lines.OutputPins["out"])[0].Frames[0];
            // Column 20 is the box's first column, where the depth step is.
            Assert.True(Grey(result, 20, 24) < 30, "dark line on the box's left edge");
            // Point (32, 24) is the box centre, away from edges, and (5, 24) is on the wall.
            Assert.True(Grey(result, 32, 24) > 50 && Grey(result, 5, 24) > 100, "toon tones away from the edges");
        }

        [Fact]
        public void ToneRendererGivesADifferentToneForEachOutput()
        {
            var outputs = Enum.GetValues(typeof(ToneOutput)).Cast<ToneOutput>().ToList();
            // One node is built for each ToneOutput value, all fed from the same two sources.
            var nodes = outputs.Select(o => new ToneRendererNode { ToneOutput = o }).ToList();
            var colour = Topology.MainInstance.Connect(new FrameSource(new[] { Colour() }), Input(false));
            var points = Topology.MainInstance.Connect(new FrameSource(new[] { Points(0.6f) }), Input(true));
            foreach (var node in nodes) { Topology.MainInstance.Connect(colour, node["colour"]); Topology.MainInstance.Connect(points, node["depth"]); }
            var results = Run(null, null, null, null, nodes.Select(n => n.OutputPins["out"]).ToArray()).Select(s => s.Frames[0]).ToList();
            for (int i = 0; i < results.Count; i++)
                for (int j = i + 1; j < results.Count; j++)
                    Assert.False(results[i].Data.SequenceEqual(results[j].Data), outputs[i] + " and " + outputs[j] + " give the same image");
            var video = results[outputs.IndexOf(ToneOutput.Video)];
            // The Video output passes the colour through unchanged, compared here on the wall at
            // (10, 10).
            Assert.Equal(Px(Colour(), 10, 10).Take(3), Px(video, 10, 10).Take(3));
            // the wall faces the camera: (0, 0, -1) in camera axes, (0, 0, 1) in view axes
            Assert.True(Near(new[] { 128, 128, 0 }, Px(results[outputs.IndexOf(ToneOutput.Normals)], 5, 5)));
            Assert.True(Near(new[] { 128, 128, 255 }, Px(results[outputs.IndexOf(ToneOutput.VisibleNormals)], 5, 5)));
            var tone = results[outputs.IndexOf(ToneOutput.ColorTone)];
            Assert.True(Px(tone, 32, 24)[0] > 150 && Grey(tone, 20, 24) < 30, "colour lit on the box, dark at its edge");
        }

        [Fact]
        public void XToonTakesTheToneByDepthAndLoadsEachLook()
        {
            var xtoon = new XToonShader { LightDirection = new Vector3(1, 0, -1) };
            var flagged = new XToonShader { AttributeMap = AttributeMapType.Highlights, Look = Look.YellowHighlight | Look.SilhouetteSmoothingOn };
            // This node gets an explicit red toon texture, which LateSource swaps for lime
            // mid-run.
            var custom = new XToonShader { ToonTexture = Solid(System.Drawing.Color.Red) };
            var points = Topology.MainInstance.Connect(new FrameSource(new[] { Points(0.6f) }), Input(true));
            Topology.MainInstance.Connect(points, xtoon);
            Topology.MainInstance.Connect(points, flagged);
            // LateSource sends two point frames numbered 0 and 1 and swaps the custom node's
            // texture between them.
            var late = new LateSource { Frames = new[] { Points(0.6f, 0), Points(0.6f, 1) }, Toon = custom, Late = Solid(System.Drawing.Color.Lime) };
            Topology.MainInstance.Connect(late, Input(true), custom);
            var sinks = TestGraph.ReadBack(new[] { xtoon.OutputPins["out"], flagged.OutputPins["out"], custom.OutputPins["out"] });
            // LateSource waits on the custom node's sink, so Sink must be set before the graph
            // runs.
            late.Sink = sinks[2];
            TestGraph.Run();
            var depth = sinks[0].Frames[0];
            Assert.NotEqual(Px(depth, 32, 24), Px(depth, 5, 24));
            // The near box must come out darker than the far wall.
            Assert.True(Grey(depth, 32, 24) < Grey(depth, 5, 24), "the near box takes the crisp tone, the far wall the faded one");
            var yellow = Px(sinks[1].Frames[0], 32, 24);
            Assert.True(yellow[0] > yellow[2] + 50 && yellow[1] > yellow[2] + 50, "xtoon-22 is yellow");
            // Frame 0 is drawn with the red texture (255, 0, 0, 255) and frame 1 with lime (0,
            // 255, 0, 255), so a texture changed while running takes effect on the next frame.
            Assert.Equal(new[] { 255, 0, 0, 255, 0, 255, 0, 255 }, Px(sinks[2].Frames[0], 32, 24).Concat(Px(sinks[2].Frames[1], 32, 24)));
        }

        static System.Drawing.Bitmap Solid(System.Drawing.Color colour)
        {
            // A 1x1 bitmap serves as a single-colour toon texture.
            var bitmap = new System.Drawing.Bitmap(1, 1);
            bitmap.SetPixel(0, 0, colour);
            return bitmap;
        }

        /// <summary>Pushes its frames; once the sink has the first, gives the toon node the Late bitmap, as a user does while it runs.</summary>
        class LateSource : Node
        {
            public Frame[] Frames;
            public XToonShader Toon;
            public System.Drawing.Bitmap Late;
            public FrameSink Sink;
            /// <summary>
            /// next is the index of the next frame to push.
            /// </summary>
            int next;
            public LateSource() { AddOutputPin("out"); }
            public override void Process()
            {
                // On the second call this waits, without a time limit, until the first frame has
                // been read back. Only then does it swap the texture, so the swap falls between
                // the two frames.
                if (next == 1) { while (Sink.Frames.Count == 0) System.Threading.Thread.Sleep(1); Toon.ToonTexture = Late; }
                if (next < Frames.Length) { PushFrame(Frames[next++]); return; }
                // After the last frame, an end-of-stream frame is sent and the node reports
                // Finished so the run can end.
                PushFrame(new EndOfStreamFrame());
                Status = NodeStatus.Finished;
            }
        }

        [Fact]
        public void HatchingStrokesDarkAreasMoreAndFollowTheFlow()
        {
            var hatching = new HatchingFilter();
            var flow = Enumerable.Range(0, 2).Select(i =>
            {
                var f = new BitmapFrame(W, H, PixelFormat.FloatRGBA) { SequenceNumber = i };
                // Every flow vector is (3, 0): a uniform shift of 3 pixels in x.
                for (int p = 0; p < W * H; p++) Buffer.BlockCopy(new[] { 3f, 0f, 0f, 0f }, 0, f.Data, 16 * p, 16);
                return (Frame)f;
            });
            Topology.MainInstance.Connect(new FrameSource(flow), Input(true), hatching["flow"]);
            var frames = Run("colour", "points", new[] { Colour(0), Colour(1) }, new[] { Points(0.6f, 0), Points(0.6f, 1) }, hatching.OutputPins["out"])[0].Frames;
            // Ink is the mean of 255 minus grey over the given area of frame 0.
            Func<Func<int, int, bool>, double> ink = area => Enumerable.Range(0, W * H).Where(i => area(i % W, i / W)).Average(i => 255 - Grey(frames[0], i % W, i / W));
            // The dark box must carry at least twice the ink of the lighter wall.
            Assert.True(ink((x, y) => InBox(x, y)) > 2 * ink((x, y) => !InBox(x, y)), "more ink on the dark box");
            // Frame 1 is compared with frame 0 moved right by shift pixels. Only columns 10..53
            // are used, so x - shift stays inside the frame.
            Func<int, double> diff = shift => Enumerable.Range(0, W * H).Where(i => i % W >= 10 && i % W < W - 10)
                .Average(i => Math.Abs(Grey(frames[1], i % W, i / W) - Grey(frames[0], i % W - shift, i / W)));
            // Moving by the flow's 3 pixels must more than halve the difference found with no
            // shift.
            Assert.True(diff(3) < diff(0) / 2, "the strokes moved with the flow");

            // 260x256 pixels, one sprite each after the first frame: the coverage pass must draw all of them
            Topology.MainInstance.Clear();
            var dense = new HatchingFilter { TargetCoverage = 4, CoverageSize = 2, SpriteSize = 1 };
            // Blank frames are all zero, at 260x256 = 66560 pixels.
            Func<PixelFormat, Frame[]> blank = format => Enumerable.Range(0, 2).Select(i => (Frame)new BitmapFrame(260, 256, format) { SequenceNumber = i }).ToArray();
            Topology.MainInstance.Connect(new FrameSource(blank(PixelFormat.FloatRGBA)), Input(true), dense["flow"]);
            Run("colour", "points", blank(PixelFormat.BGRA32), blank(PixelFormat.FloatRGBA), dense.OutputPins["out"]);
            // The sprite count must lie between 66560 and 66560 + 260 + 256 = 67076.
            Assert.InRange(((System.Collections.ICollection)TestGraph.Field(dense, "sprites")).Count, 260 * 256, 260 * 256 + 260 + 256);
        }

        [Fact]
        public void WinnemoellerAbstractionFlattensColoursAndDrawsEdges()
        {
            var abstraction = new RGBZcamera.Library.WinnemoellerAbstraction.WinnemoellerAbstraction();
            // Abstraction uses only the colour input, on the pin named in.
            var result = Run("in", null, new[] { Colour() }, null, abstraction.OutputPins["out"])[0].Frames[0];
            var input = Colour();
            // This counts distinct whole grey levels along row 5 on the wall; the input has 64,
            // one per column, so the result must have fewer than 32.
            Func<BitmapFrame, int> shades = f => Enumerable.Range(0, W).Select(x => (int)Grey(f, x, 5)).Distinct().Count();
            Assert.True(shades(result) < shades(input) / 2, "fewer shades along a row of the wall");
            // The darkest of columns 20..24 on row 24 must be more than 20 grey levels below the
            // box centre.
            Assert.True(Enumerable.Range(20, 5).Min(x => Grey(result, x, 24)) < Grey(result, 32, 24) - 20, "an edge line inside the box's border");
        }

        [Fact]
        public void BackgroundSubtractionRemovesTheWallAndShowsTheMatte()
        {
            var matte = new BackgroundSubtraction { PlaneThreshold = 0.2f, MattingTechnique = MattingTechnique.BinaryMatte };
            var shown = new BackgroundSubtraction { PlaneThreshold = 0.2f, ShowMatte = true, MattingTechnique = MattingTechnique.BinaryMatte };
            var colour = Topology.MainInstance.Connect(new FrameSource(new[] { Colour() }), Input(false));
            var points = Topology.MainInstance.Connect(new FrameSource(new[] { Points(0.6f) }), Input(true));
            foreach (var node in new[] { matte, shown }) { Topology.MainInstance.Connect(colour, node["colour"]); Topology.MainInstance.Connect(points, node["points"]); }
            var sinks = Run(null, null, null, null, matte.OutputPins["out"], shown.OutputPins["out"]);
            // With a binary matte, the wall becomes fully transparent black while the box keeps
            // its colour.
            Assert.Equal(new[] { 0, 0, 0, 0 }, Px(sinks[0].Frames[0], 5, 5));
            Assert.Equal(Px(Colour(), 32, 24), Px(sinks[0].Frames[0], 32, 24));
            // The shown matte is 0 on the wall and 255 on the box, read from the red channel.
            Assert.Equal(new[] { 0, 255 }, new[] { Px(sinks[1].Frames[0], 5, 5)[0], Px(sinks[1].Frames[0], 32, 24)[0] });
        }

        [Fact]
        public void StereoWarperDisparityGrowsAsTheBoxComesNearer()
        {
            var disparity = new List<int>();
            foreach (var boxZ in new[] { 0.9f, 0.5f })
            {
                // The graph is shared and rebuilt for each depth, so it is cleared first.
                Topology.MainInstance.Clear();
                // Both views use the same intrinsics that Points used and default-constructed
                // extrinsics.
                var K = new IntrinsicParameters { Fx = F, Fy = F, Cx = W / 2f, Cy = H / 2f };
                var stereo = new StereoWarper { SourceIntrinsics = K, TargetIntrinsics = K, SourceExtrinsics = new ExtrinsicParameters(), TargetExtrinsics = new ExtrinsicParameters(), CropView = false };
                var sinks = Run("colourIn", "pointsIn", new[] { Colour() }, new[] { Points(boxZ) }, stereo.OutputPins["colourOutL"], stereo.OutputPins["colourOutR"]);
                // The box's left edge is the first column on row 24 whose blue is below 100; the
                // box has blue 30 and the wall at least 120.
                Func<BitmapFrame, int> boxLeft = f => Enumerable.Range(0, W).First(x => Px(f, x, 24)[2] < 100);
                // Disparity is the box's left column in the left view minus its left column in the
                // right view.
                disparity.Add(boxLeft(sinks[0].Frames[0]) - boxLeft(sinks[1].Frames[0]));
            }
            // The box at 0.5 must show a larger, positive disparity than the box at 0.9.
            Assert.True(disparity[1] > disparity[0] && disparity[1] > 0, "disparities " + string.Join(", ", disparity));
        }
    }
}
