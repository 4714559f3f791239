/*
 * Tests the mesh renderer, the MeshTools normal buffer and the relighter on one synthetic scene: a
 * 24x20 pixel box at 0.6 m in front of a wall at 1 m. Input builds the scene either as per-pixel
 * 3D points or as a colour image, and feeds it to the GPU through a FrameSource and TextureInput
 * on Topology.MainInstance. Each test connects its nodes to that input. Run then attaches
 * read-back sinks, runs the graph, and the test samples pixels of the last frames.
 */
using System;
using System.IO;
using System.Linq;
using OpenTK;
using RGBZcamera.Library;
using RGBZcamera.Library.Config;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using Xunit;
using OpenTK.Graphics.OpenGL;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    /// <summary>The renderer's Mesh and Relighting styles on a box (z = 0.6 m) in front of a wall (z = 1 m).</summary>
    public class MeshRelightTests
    {
        const int W = 64, H = 48;

        public MeshRelightTests()
        {
            // Toolkit.Init comes before any window or GL context is made. Clearing the shared
            // topology keeps nodes from an earlier test out of this test's run.
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Topology.MainInstance.Clear();
        }

        /// <summary>Points seen by a camera with f = 60 px (points) or the box's orange on grey (colour).</summary>
        static INode Input(bool points)
        {
            var f = new BitmapFrame(W, H, points ? PixelFormat.FloatRGBA : PixelFormat.BGRA32);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // The box covers x 20..43 and y 14..33, about centred on the 64x48 image.
                    bool box = x >= 20 && x < 44 && y >= 14 && y < 34;
                    float z = box ? 0.6f : 1;
                    // Back-projection through a pinhole with its centre at (32, 24) and f = 60 px:
                    // x = 44 on the box gives X = 12 / 60 * 0.6 = 0.12 m. The fourth float is the
                    // point's distance from the camera.
                    var p = new Vector3((x - W / 2f) / 60 * z, (y - H / 2f) / 60 * z, z);
                    // Points take 16 bytes per pixel (four floats). The colour is written as B, G,
                    // R, A, so the box is R 200, G 80, B 40.
                    if (points) Buffer.BlockCopy(new[] { p.X, p.Y, p.Z, p.Length }, 0, f.Data, y * f.Stride + 16 * x, 16);
                    else Buffer.BlockCopy(box ? new byte[] { 40, 80, 200, 255 } : new byte[] { 180, 180, 180, 255 }, 0, f.Data, y * f.Stride + 4 * x, 4);
                }
            // Rgba32f keeps the point coordinates as floats, and the colour uses the default
            // TextureInput. Connect returns a node that callers connect onward.
            return Topology.MainInstance.Connect(new FrameSource(f), points ? new TextureInput { InternalFormat = PixelInternalFormat.Rgba32f } : new TextureInput());
        }

        /// <summary>
        /// Reads back each node's "out" pin in argument order. A node whose sink got no frame
        /// yields null.
        /// </summary>
        static BitmapFrame[] Run(params Node[] nodes)
        {
            var sinks = TestGraph.ReadBack(nodes.Select(n => n.OutputPins["out"]));
            TestGraph.Run();
            return sinks.Select(s => s.Frames.LastOrDefault()).ToArray();
        }

        /// <summary>
        /// Returns the first three bytes of a 4-byte pixel, which for BGRA frames are B, G, R.
        /// </summary>
        static int[] Px(BitmapFrame f, int x, int y) { return f.Data.Skip(y * f.Stride + 4 * x).Take(3).Select(b => (int)b).ToArray(); }

        [Fact]
        public void MeshRendererShowsTheBoxFromTheEyeAtTheRequestedSize()
        {
            // front looks along +z from the input camera's own position. moved is shifted 0.2 m in
            // x and y and looks parallel to it.
            var front = new MeshRenderer { Size = new System.Drawing.Size(80, 60), Eye = Vector3.Zero, LookAt = Vector3.UnitZ };
            var moved = new MeshRenderer { Size = front.Size, Eye = new Vector3(0.2f, 0.2f, 0), LookAt = new Vector3(0.2f, 0.2f, 1) };
            var points = Input(true);
            foreach (var node in new[] { front, moved }) Topology.MainInstance.Connect(points, node);
            var images = Run(front, moved);
            // Both outputs take the requested 80x60, not the 64x48 of the input.
            Assert.Equal(new[] { 80, 60, 80, 60 }, images.SelectMany(f => new[] { f.Width, f.Height }));
            // f = 30 / tan 30 = 52 px. From the front the box covers x 30..49, y 21..37, its sides edge-on; from 0.2 m
            // right and below, its right side shows at x 32..39 (y < 24) and its bottom at y 21..27, grazing the head light.
            Func<int, int, int, int> grey = (i, x, y) => Px(images[i], x, y)[0];
            Assert.True(grey(0, 35, 15) > 200 && grey(0, 22, 24) > 200 && grey(0, 40, 30) > 200, "wall and box front lit");
            // Values below 128 mark the side faces that the moved view now sees.
            Assert.True(grey(1, 35, 15) < 128 && grey(1, 22, 24) < 128, "the box's right and bottom sides");
            Assert.True(grey(1, 20, 12) > 200, "the box's front moved up and left");
        }

        [Fact]
        public void MeshToolsNormalsOfAFlatGridFaceTheCameraUpToItsEdges()
        {
            // a plane at z = 1, 3x3 points 0.1 m apart: every face of it has the normal (0, 0, -1)
            var grid = new BitmapFrame(3, 3, PixelFormat.FloatRGB);
            // Point i sits in column i % 3 and row i / 3, with 12 bytes per FloatRGB point.
            for (int i = 0; i < 9; i++) Buffer.BlockCopy(new[] { 0.1f * (i % 3), 0.1f * (i / 3), 1f }, 0, grid.Data, 12 * i, 12);
            var normals = new Vector3[9];
            // The GameWindow supplies the current GL context that GenBuffers needs. The buffer is
            // read back before the window is disposed.
            using (new GameWindow(8, 8))
            {
                int buffer;
                GL.GenBuffers(1, out buffer);
                MeshTools.UpdateNormalBuffer(grid, buffer);
                GL.BindBuffer(BufferTarget.ArrayBuffer, buffer);
                // The read expects one Vector3 normal per grid point, nine in all.
                GL.GetBufferSubData(BufferTarget.ArrayBuffer, IntPtr.Zero, (IntPtr)(9 * Vector3.SizeInBytes), normals);
            }
            // Each normal, corner and edge points included, must lie within 0.01 of (0, 0, -1).
            Assert.All(normals, n => Assert.True((n + Vector3.UnitZ).Length < 0.01f, n.ToString()));
        }

        [Fact]
        public void RelighterLightsByTheEnvironmentMapAndOutputsTheMatte()
        {
            // A fresh directory per run, so no other run shares this ini file.
            string ini = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rgbz-relight-" + Guid.NewGuid().ToString("N"))).FullName, "_config.ini");
            File.WriteAllText(ini, "[General]\nBackgroundPlane = 0, 0, -1, 1\nPlaneThreshold = 0.2\n[Relighting]\n" +
                "LightingCoefficients = 0.5641895, 0.5641895, 0.5641895\nEnvironmentMap = Grove\nScaleAlbedo = 2\nRotation = 90\nOutputMatte = 1\n");
            var config = new ConfigReader(ini);
            // matte reads every setting, grove only the map and albedo scale, and none only the
            // coefficients. campus matches grove except for the map.
            Relighter matte = new Relighter(), grove = new Relighter(), none = new Relighter();
            var campus = new Relighter { EnvironmentMap = EnvironmentMap.Campus, ScaleAlbedo = 2 };
            config.ReadSettings(matte, "General", "BackgroundPlane", "PlaneThreshold");
            config.ReadSettings(matte, "Relighting", "LightingCoefficients", "EnvironmentMap", "ScaleAlbedo", "Rotation", "OutputMatte");
            config.ReadSettings(grove, "Relighting", "EnvironmentMap", "ScaleAlbedo");
            config.ReadSettings(none, "Relighting", "LightingCoefficients");
            INode colour = Input(false), points = Input(true);
            // All four relighters share the same two input nodes, one on each of the "colour" and
            // "points" pins.
            foreach (var node in new[] { matte, grove, campus, none }) { Topology.MainInstance.Connect(colour, node["colour"]); Topology.MainInstance.Connect(points, node["points"]); }
            var images = Run(matte, grove, campus, none);

            // The plane (0, 0, -1, 1) is z = 1. Wall points lie on it (distance 0 < 0.2) and come
            // out black; box points lie 0.4 m off it and come out white.
            Assert.Equal(new[] { 0, 0, 0, 255, 255, 255 }, Px(images[0], 5, 5).Concat(Px(images[0], 32, 24)));
            // Sums the absolute B, G, R differences between the Grove and Campus outputs at one
            // pixel.
            Func<int, int, int> difference = (x, y) => Px(images[1], x, y).Zip(Px(images[2], x, y), (a, b) => Math.Abs(a - b)).Sum();
            Assert.True(difference(5, 5) > 30 && difference(32, 24) > 30, "Grove and Campus light alike");
            // None takes the coefficients: L00 = 0.5641895 gives an irradiance of 1/2 everywhere.
            Assert.True(Px(images[3], 32, 24).Concat(Px(images[3], 5, 5)).Zip(new[] { 20, 40, 100, 90, 90, 90 }, (a, b) => Math.Abs(a - b)).All(d => d <= 1), "half the colour");
        }
    }
}
