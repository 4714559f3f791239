/*
 * Tests configuration reading and the Renderer's OpenGL depth nodes by building small graphs in
 * the shared topology and running them with TestGraph.Run. Frames computes input pixels, saves
 * them as raw files and replays them through a RawSource. Capture reads texture results back
 * through TextureOutput into raw files, which Result loads and At samples as float vectors. Points
 * chains a depth source into DistanceImageToPointCloud, and Reproject builds the two-camera
 * reprojection that AssertAligned checks by projecting each point back. The geometric tests use
 * focal length 30 with the principal point at the image centre, so expected values can be worked
 * out by hand.
 */
using System;
using System.IO;
using System.Linq;
using OpenTK;
using RGBZcamera.Library;
using RGBZcamera.Library.Config;
using RGBZcamera.Library.FillIn;
using VideoLib;
using VideoLib.Filters;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Sinks;
using VideoLib.Sources;
using VideoLib.Vision;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    /// <summary>Config reading and the Renderer's depth chain (RGBZcamera.Library), run on tiny frames as RendererProgram runs them.</summary>
    public class LibraryChainTests
    {
        /// <summary>
        /// A new directory per instance; xUnit builds one instance per test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "rgbz-lib-" + Guid.NewGuid().ToString("N"));
        readonly Topology topology;

        public LibraryChainTests()
        {
            // OpenTK is initialised, preferring the native backend, before any OpenGL node is
            // created.
            OpenTK.Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Topology.MainInstance.Clear();
            topology = Topology.MainInstance;
            Directory.CreateDirectory(dir);
        }

        /// <summary>Writes frames 0..n-1 (Grey16, RGB24 or FloatRGBA) and returns a source for them.</summary>
        RawSource Frames(string name, int w, int h, int n, PixelFormat format, Func<int, int, int, float[]> pixel)
        {
            // Grey16 is one 2-byte channel and RGB24 is three 1-byte channels; any other format is
            // written as four 4-byte floats.
            int channels = format == PixelFormat.Grey16 ? 1 : format == PixelFormat.RGB24 ? 3 : 4;
            int bytes = format == PixelFormat.Grey16 ? 2 : format == PixelFormat.RGB24 ? 1 : 4;
            for (int i = 0; i < n; i++)
            {
                var frame = new BitmapFrame(w, h, format);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        float[] v = pixel(i, x, y);
                        for (int c = 0; c < channels; c++)
                        {
                            // For FloatRGBA pixel (2, 0), channel 1 lies at (2 * 4 + 1) * 4 = 36.
                            int at = y * frame.Stride + (x * channels + c) * bytes;
                            // Grey16 values are cast to ushort and RGB24 values to byte, so
                            // fractions are dropped.
                            if (format == PixelFormat.Grey16) BitConverter.GetBytes((ushort)v[c]).CopyTo(frame.Data, at);
                            else if (format == PixelFormat.RGB24) frame.Data[at] = (byte)v[c];
                            else BitConverter.GetBytes(v[c]).CopyTo(frame.Data, at);
                        }
                    }
                RawSink.SaveFrameToFile(frame, Path.Combine(dir, name + "-" + i + ".raw"));
            }
            // LastNumber n - 1 ends the replay after the last file written above.
            return new RawSource(Path.Combine(dir, name + "-{0}.raw")) { FPS = 1000, LastNumber = n - 1 };
        }

        /// <summary>Reads a texture stream back as frames of the given format.</summary>
        void Capture(object from, string name, PixelFormat format)
        {
            topology.Connect(from, new TextureOutput(format), new RawSink(Path.Combine(dir, name + "-{0}.raw")));
        }

        BitmapFrame Result(string name, int i)
        {
            return RawSource.LoadFrameFromFile(Path.Combine(dir, name + "-" + i + ".raw"));
        }

        static Vector4 At(BitmapFrame f, int x, int y)
        {
            // The channel count comes from the stride, assuming 4-byte floats and packed rows:
            // FloatRGBA 32 wide has stride 512, and 512 / 32 / 4 = 4. A Float frame gives 1, and
            // missing channels read as 0.
            int channels = f.Stride / f.Width / 4, at = y * f.Stride + x * channels * 4;
            Func<int, float> c = k => k < channels ? BitConverter.ToSingle(f.Data, at + 4 * k) : 0;
            return new Vector4(c(0), c(1), c(2), c(3));
        }

        static IntrinsicParameters Intrinsics(float f, float cx, float cy)
        {
            // 15.5, 11.5 is the exact centre of a 32x24 image.
            return new IntrinsicParameters { F = f, C = new[] { cx, cy } };
        }

        /// <summary>Depth in mm of a flat wall, as the recorder writes it.</summary>
        INode Points(RawSource depth, IntrinsicParameters k, DistanceImageToPointCloud.DistanceImageType type)
        {
            // Depth enters as a one-channel 32-bit float texture; the returned last node is what
            // callers connect onward.
            return topology.Connect(depth, new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f },
                new DistanceImageToPointCloud { Intrinsics = k, MapType = type });
        }

        [Fact]
        public void ConfigReaderReadsADataSetAndReadSettingsSetsANodesProperties()
        {
            string set = Path.Combine(dir, "data", "input", "set1");
            Directory.CreateDirectory(set);
            string ini = Path.Combine(set, "_config.ini");
            // The file mixes separators (commas, spaces, a bracketed list split by a semicolon), a
            // trailing f on a float, a key no node has and an empty value.
            File.WriteAllText(ini, string.Join("\n",
                "; a data set", "[General]", "SensorType = Kinect2",
                "[Video]", "Filenames = video-{0:D4}.png", "FirstFrame = 2", "LastFrame = 9",
                "[depth]", "filenames = depth-{0:D4}.raw", "FirstFrame = 1", "LastFrame = 10",
                "[VideoCalib]", "fc = 525.5", "cc = [ 319.5 ; 239.5 ]", "kc = 0.1, -0.2, 0, 0, 0", "tc = 25.0, 0.0, -10", "omc = 0, 0, 0",
                "[DepthCalib]", "fc = 575", "cc = 320, 240", "tc = 0 0 0", "omc = 0, 0, 0",
                "[Reprojection]", "MapType = DepthMap", "CropNear = 0.75f", "CleanupMode = 1", "NoSuchKey = 3",
                "[FillIn]", "Levels = 2", "RangeSigma = "));

            var config = new ConfigReader(ini);
            Assert.Equal("set1", config.DatasetName);
            Assert.Equal(set, config.InputDir);
            // The output and results directories are siblings of input under data: data/input/set1
            // gives data/output/set1 and data/results/set1.
            Assert.Equal(Path.Combine(dir, "data", "output", "set1"), config.OutputDir);
            Assert.Equal(Path.Combine(dir, "data", "results", "set1"), config.ResultsDir);
            // The lower-case [depth] section and filenames key are still found, and the file
            // pattern is joined to the input directory.
            Assert.Equal(Path.Combine(set, "depth-{0:D4}.raw"), config.Depth.Files);
            Assert.Equal(new[] { 2, 9, 1, 10 }, new[] { config.Video.FirstFrame, config.Video.LastFrame, config.Depth.FirstFrame, config.Depth.LastFrame });
            var k = config.Video.IntrParams;
            // One fc value sets both Fx and Fy; the first two kc values are K1 and K2.
            Assert.Equal(new[] { 525.5f, 525.5f, 319.5f, 239.5f, 0.1f, -0.2f }, new[] { k.Fx, k.Fy, k.Cx, k.Cy, k.K1, k.K2 });
            // tc is given in millimetres and kept in metres: 25.0 becomes 0.025.
            Assert.Equal(new[] { 0.025f, 0, -0.01f }, config.Video.ExtrParams.T);
            Assert.Equal(new[] { 575f, 320f }, new[] { config.Depth.IntrParams.Fx, config.Depth.IntrParams.Cx });
            // ReadSetting returns the enum as an int; the Kinect default applies only to a missing
            // key.
            Assert.Equal((int)SensorType.Kinect2, config.ReadSetting("General", "SensorType", SensorType.Kinect));

            Topology.MainInstance.Clear();
            var points = new DistanceImageToPointCloud();
            var reprojection = new ReprojectionNode();
            var fillIn = new MultiResolutionFillIn();
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured because ReadSettings reports unknown keys there; finally
            // restores it even when a read throws.
            Console.SetOut(output);
            try
            {
                config.ReadSettings(points, "Reprojection", "MapType");
                config.ReadSettings(reprojection, "Reprojection", "CropNear", "CropFar", "CleanupMode", "NoSuchKey", "SobelThreshold");
                config.ReadSettings(fillIn, "FillIn", "Levels", "RangeSigma", "Factor");
            }
            finally { Console.SetOut(console); }
            Assert.Equal(DistanceImageToPointCloud.DistanceImageType.DepthMap, points.MapType);
            Assert.Equal(0.75f, reprojection.CropNear);
            // Keys that are listed but absent from the file, CropFar and SobelThreshold, keep the
            // node's values of 5.0 and 0.5.
            Assert.Equal(5.0f, reprojection.CropFar);
            // CleanupMode = 1 is read as the enum value SobelThresholding.
            Assert.Equal(DepthCleanupMode.SobelThresholding, reprojection.CleanupMode);
            Assert.Equal(0.5f, reprojection.SobelThreshold);
            // The empty RangeSigma keeps 0.05, and the absent Factor keeps 2.
            Assert.Equal(new object[] { 2, 0.05f, 2 }, new object[] { fillIn.Levels, fillIn.RangeSigma, fillIn.Factor });
            Assert.Contains("\"NoSuchKey\" not found", output.ToString());

            // Appended last, the key lands in [FillIn]. ReadSettings picks it up even though the
            // reader already exists, and two cannot be parsed as a number.
            File.AppendAllText(ini, "\nFactor = two\n");
            Assert.Throws<FormatException>(() => config.ReadSettings(fillIn, "FillIn", "Factor"));
        }

        [Fact]
        public void MedianFillInFillsAOnePixelHoleAndPixelSearchReplaceTurnsItsSentinelIntoAHole()
        {
            // a wall at 1 m with a hole at (3,2), a flying pixel at (4,3) and the saturated code at (6,4)
            var depth = Frames("depth", 8, 6, 1, PixelFormat.Grey16, (i, x, y) =>
                new float[] { x == 3 && y == 2 ? 0 : x == 4 && y == 3 ? 3000 : x == 6 && y == 4 ? 65535 : 1000 });
            // The depth enters as a one-channel 32-bit float texture, and the result is captured
            // as one Float channel.
            var chain = topology.Connect(depth, new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f },
                new MedianFillIn(), new PixelSearchReplace());
            Capture(chain, "out", PixelFormat.Float);
            TestGraph.Run();

            var result = Result("out", 0);
            // Read-back values are fractions of 65535, so 1000 mm reads as about 0.01526, and
            // multiplying by 65535 restores millimetres.
            Func<int, int, float> mm = (x, y) => At(result, x, y).X * 65535;
            Assert.Equal(1000, mm(3, 2), 1);  // the median, not the mean 1250
            // A valid outlier keeps its value.
            Assert.Equal(3000, mm(4, 3), 1);
            Assert.Equal(0, mm(6, 4));
            Assert.Equal(1000, mm(0, 0), 1);
        }

        [Fact]
        public void DistanceImageToPointCloudTurnsAFlatWallIntoPointsAtItsDistance()
        {
            var k = Intrinsics(30, 15.5f, 11.5f);
            var depth = Frames("depth", 32, 24, 1, PixelFormat.Grey16, (i, x, y) => new float[] { 1500 });
            Capture(Points(depth, k, DistanceImageToPointCloud.DistanceImageType.DepthMap), "depthmap", PixelFormat.FloatRGBA);
            var range = Points(depth, k, DistanceImageToPointCloud.DistanceImageType.DistanceMap);
            Capture(range, "distancemap", PixelFormat.FloatRGBA);
            // The distance-map points feed both a capture and PointCloudToDistanceMap, which
            // writes one float per pixel.
            topology.Connect(range, new PointCloudToDistanceMap(), new RawSink(Path.Combine(dir, "distance-{0}.raw")));
            TestGraph.Run();

            BitmapFrame depthMap = Result("depthmap", 0), distanceMap = Result("distancemap", 0), distance = Result("distance", 0);
            foreach (var p in new[] { new[] { 0, 0 }, new[] { 31, 23 }, new[] { 15, 11 }, new[] { 5, 20 } })
            {
                Vector4 d = At(depthMap, p[0], p[1]), r = At(distanceMap, p[0], p[1]);
                Assert.Equal(1.5f, d.Z, 4);
                // At (0, 0), X = (0 - 15.5) / 30 * 1.5 = -0.775 and Y = (0 - 11.5) / 30 * 1.5 =
                // -0.575, at Z = 1.5.
                Assert.Equal((p[0] - 15.5f) / 30 * 1.5f, d.X, 4);
                Assert.Equal((p[1] - 11.5f) / 30 * 1.5f, d.Y, 4);
                // In the distance map, 1.5 m is measured along each ray. So the point's length is
                // 1.5, its direction matches the depth-map point's, and W holds the distance.
                Assert.Equal(1.5f, r.Xyz.Length, 4);
                Assert.Equal(r.X / r.Z, d.X / d.Z, 4);
                Assert.Equal(1.5f, r.W, 4);
                Assert.Equal(1.5f, BitConverter.ToSingle(distance.Data, p[1] * distance.Stride + 4 * p[0]), 4);
            }
        }

        /// <summary>
        /// Reprojects a wall (32x24 depth camera) into a colour camera of the same focal length that
        /// sees more (64x48); the colour pixels encode their own coordinates.
        /// </summary>
        void Reproject(float translation, out BitmapFrame points, out BitmapFrame colour)
        {
            var k = Intrinsics(30, 15.5f, 11.5f);
            var depth = Frames("depth", 32, 24, 1, PixelFormat.Grey16, (i, x, y) => new float[] { 1500 });
            // Red and green hold 4x and 4y, at most 63 * 4 = 252, so each colour pixel encodes its
            // own coordinates, and dividing by 4 recovers them.
            var video = Frames("video", 64, 48, 1, PixelFormat.RGB24, (i, x, y) => new float[] { 4 * x, 4 * y, 0 });
            var reprojection = new ReprojectionNode
            {
                SourceExtrinsics = new ExtrinsicParameters(),
                SourceIntrinsics = k,
                TargetExtrinsics = new ExtrinsicParameters { T = new[] { translation, 0, 0 } },
                TargetIntrinsics = Intrinsics(30, 31.5f, 23.5f)
            };
            topology.Connect(Points(depth, k, DistanceImageToPointCloud.DistanceImageType.DepthMap), reprojection["pointsIn"]);
            topology.Connect(video, new TextureInput(), reprojection["colourIn"]);
            Capture(reprojection.OutputPins["pointsOut"], "points", PixelFormat.FloatRGBA);
            Capture(reprojection.OutputPins["colourOut"], "colour", PixelFormat.RGB24);
            TestGraph.Run();
            points = Result("points", 0);
            colour = Result("colour", 0);
        }

        /// <summary>
        /// Each point is a depth pixel's point moved by translation along x, and lies on the colour
        /// pixel it is stored at; returns the number of points.
        /// </summary>
        static int AssertAligned(BitmapFrame points, BitmapFrame colour, float translation)
        {
            Assert.Equal(new[] { colour.Width, colour.Height }, new[] { points.Width, points.Height });
            int count = 0;
            for (int y = 0; y < points.Height; y++)
                for (int x = 0; x < points.Width; x++)
                {
                    Vector4 p = At(points, x, y);
                    if (p.Z == 0) { Assert.Equal(Vector4.Zero, p); continue; }  // a hole is all 0, as the later stages take it
                    count++;
                    // the colour pixel's own coordinates in the full colour image
                    float u = colour.Data[y * colour.Stride + 3 * x] / 4f, v = colour.Data[y * colour.Stride + 3 * x + 1] / 4f;
                    // Projects the point back into the depth camera after taking away the
                    // translation; landing within 0.05 of a whole pixel shows it came from one
                    // depth pixel. For depth pixel (0, 0) with no translation, X = -0.775 gives sx
                    // = 30 * -0.775 / 1.5 + 15.5 = 0, and u = 16.
                    double sx = 30 * (p.X - translation) / p.Z + 15.5, sy = 30 * p.Y / p.Z + 11.5;
                    Assert.Equal(Math.Round(sx), sx, 0.05);
                    Assert.Equal(Math.Round(sy), sy, 0.05);
                    // without translation the depth pixel (sx, sy) is colour pixel (sx + 16, sy + 12)
                    Assert.Equal(sx + 16 + 30 * translation / 1.5, u, 0.05);
                    Assert.Equal(sy + 12, v, 0.05);
                    Assert.Equal(1.5, p.Z, 0.001);
                    // W holds the point's distance.
                    Assert.Equal(p.Xyz.Length, p.W, 0.001);
                }
            return count;
        }

        [Fact]
        public void ReprojectionWithTwoCamerasAtOnePlaceMapsThePointsOntoTheSamePixelsAndCropsTheColour()
        {
            BitmapFrame points, colour;
            Reproject(0, out points, out colour);
            // the depth camera's view is the 32x24 middle of the colour image (the crop rounds outwards)
            Assert.InRange(colour.Width, 32, 33);
            Assert.InRange(colour.Height, 24, 25);
            // The first cropped pixel's encoded coordinates show where the crop begins in the full
            // colour image: column 15 or 16, row 11 or 12.
            Assert.InRange(colour.Data[0] / 4, 15, 16);
            Assert.InRange(colour.Data[1] / 4, 11, 12);
            // At least 31 * 23 = 713 of the 768 points must be valid.
            Assert.InRange(AssertAligned(points, colour, 0), 31 * 23, 32 * 24);
        }

        [Fact]
        public void ReprojectionIntoATranslatedCameraMovesThePoints()
        {
            BitmapFrame points, colour;
            Reproject(0.1f, out points, out colour);
            // each depth pixel lands 0.1 m * 30 / 1.5 m = 2 pixels further right than before
            Assert.True(AssertAligned(points, colour, 0.1f) > 20 * 20);
        }
        [Fact]
        public void MultiResolutionFillInFillsAHoleFromTheSideOfTheSameColour()
        {
            // red wall at 1 m left of x = 16, blue wall at 2 m right of it; a 4x4 hole at the edge of the red side;
            // reprojected as the renderer does (one camera here), which leaves holes along the depth edge too
            Func<int, int, bool> hole = (x, y) => x >= 12 && x < 16 && y >= 10 && y < 14;
            // Hole pixels get 0; elsewhere the wall is 1000 mm left of column 16 and 2000 mm from
            // there on.
            var depth = Frames("depth", 32, 24, 1, PixelFormat.Grey16, (i, x, y) => new float[] { hole(x, y) ? 0 : x < 16 ? 1000 : 2000 });
            var video = Frames("video", 32, 24, 1, PixelFormat.RGB24, (i, x, y) => x < 16 ? new float[] { 255, 0, 0 } : new float[] { 0, 0, 255 });
            var k = Intrinsics(30, 15.5f, 11.5f);
            var reprojection = new ReprojectionNode { SourceExtrinsics = new ExtrinsicParameters(), SourceIntrinsics = k,
                TargetExtrinsics = new ExtrinsicParameters(), TargetIntrinsics = k, CropView = false };
            topology.Connect(Points(depth, k, DistanceImageToPointCloud.DistanceImageType.DepthMap), reprojection["pointsIn"]);
            topology.Connect(video, new TextureInput(), reprojection["colourIn"]);
            var fillIn = new MultiResolutionFillIn();
            // Both fill-in nodes read the same reprojection outputs, one at the default levels and
            // one with Levels = 0.
            var fullResolution = new MultiResolutionFillIn { Levels = 0 };
            foreach (var node in new[] { fillIn, fullResolution })
            {
                topology.Connect(reprojection.OutputPins["colourOut"], node["colour"]);
                topology.Connect(reprojection.OutputPins["pointsOut"], node["points"]);
            }
            Capture(fillIn, "out", PixelFormat.FloatRGBA);
            Capture(fullResolution, "full", PixelFormat.FloatRGBA);
            TestGraph.Run();

            var result = Result("out", 0);
            // Around the hole, in columns 10..19 and rows 8..15, Z must be 1 m left of column 16
            // and 2 m from there on, so the hole takes the red side's depth.
            for (int y = 8; y < 16; y++)
                for (int x = 10; x < 20; x++)
                    Assert.Equal(x < 16 ? 1.0 : 2.0, At(result, x, y).Z, 0.01);
            for (int y = 0; y < 24; y++)
                for (int x = 0; x < 32; x++)
                    Assert.True(At(result, x, y).Z > 0, "a hole left at " + x + ", " + y);
            // Levels 0 fills at full resolution alone
            Assert.Equal(1.0, At(Result("full", 0), 13, 11).Z, 0.01);
        }

        [Fact]
        public void SpatioTemporalFilterSmoothsNoisyDepthOverTwoFramesWithFlow()
        {
            // a wall at 1.5 m with +-30 mm of noise that differs per frame; a static scene, so zero flow
            var noise = new Random(7);
            // Seed 7 makes the noise repeatable. Next(61) gives 0..60, so depth is 1470..1530 mm
            // with mean 1500 and standard deviation sqrt((61 * 61 - 1) / 12) ≈ 17.6 mm. Frame 0's
            // pixels draw first, then frame 1's, so the two frames differ.
            var depth = Frames("depth", 32, 24, 2, PixelFormat.Grey16, (i, x, y) => new float[] { 1470 + noise.Next(61) });
            var video = Frames("video", 32, 24, 2, PixelFormat.RGB24, (i, x, y) => new float[] { 128, 128, 128 });
            // An all-zero float[4] is zero flow.
            var flow = Frames("flow", 32, 24, 2, PixelFormat.FloatRGBA, (i, x, y) => new float[4]);
            var filter = new SpatioTemporalFilter();
            var colour = topology.Connect(video, new TextureInput());
            topology.Connect(colour, filter["currentVideo"]);
            // The same colour texture reaches the filter directly and, delayed by one frame, as
            // the previous video.
            topology.Connect(colour, new DelayFilter(1) { DuplicateFirst = true }, filter["previousVideo"]);
            topology.Connect(flow, new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f }, filter["flow"]);
            topology.Connect(Points(depth, Intrinsics(30, 15.5f, 11.5f), DistanceImageToPointCloud.DistanceImageType.DepthMap), filter["distance"]);
            Capture(filter, "out", PixelFormat.FloatRGBA);
            TestGraph.Run();

            // Gives Z for each pixel of result i, row by row: n = 33 is pixel (1, 1).
            Func<int, double[]> z = i => Enumerable.Range(0, 32 * 24).Select(n => (double)At(Result("out", i), n % 32, n / 32).Z).ToArray();
            Func<double[], double> spread = v => Math.Sqrt(v.Select(a => (a - v.Average()) * (a - v.Average())).Average());
            double[] first = z(0), second = z(1);
            Assert.Equal(1.5, first.Average(), 0.005);
            Assert.Equal(1.5, second.Average(), 0.005);
            // 0.017 / 3 ≈ 0.0057 m, so frame 0 alone must cut the spread about threefold.
            Assert.True(spread(first) < 0.017 / 3, "spatial smoothing: " + spread(first));  // the input's spread is 0.0177 m
            // Frame 1, filtered together with frame 0, must be at least 5% smoother.
            Assert.True(spread(second) < spread(first) * 0.95, "temporal smoothing: " + spread(second) + " vs " + spread(first));
        }

        [Fact]
        public void FlowAveragerAveragesAlongTheFlow()
        {
            // a bright column moving from x = 10 to x = 12, and the flow of 2 pixels that says so
            var frames = Frames("in", 32, 8, 2, PixelFormat.FloatRGBA, (i, x, y) => x == 10 + 2 * i ? new float[] { 1, 1, 1, 1 } : new float[4]);
            // Flow (2, 0) everywhere matches the column's move of 2 pixels per frame.
            var flow = Frames("flow", 32, 8, 2, PixelFormat.FloatRGBA, (i, x, y) => new float[] { 2, 0, 0, 0 });
            var averager = new FlowAverager();
            topology.Connect(frames, new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f }, averager["in"]);
            topology.Connect(flow, new TextureInput { InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f }, averager["flow"]);
            Capture(averager, "out", PixelFormat.FloatRGBA);
            TestGraph.Run();

            var second = Result("out", 1);
            Assert.Equal(1, At(second, 12, 4).X, 0.001);  // 0.2 without the flow
            Assert.Equal(0, At(second, 10, 4).X, 0.001);  // 0.8 without the flow
            // In frame 0 the column keeps its full value of 1.
            Assert.Equal(1, At(Result("out", 0), 10, 4).X, 0.001);
        }
    }
}
