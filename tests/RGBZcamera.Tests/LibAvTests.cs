/*
 * Tests the libav nodes and wrappers: LibAvConvert changing pixel format and size, LibAvSink
 * encoding frames to a file, LibAvSource decoding them back, and LibAvFormatContext and LibAvFrame
 * used directly. Input frames come from TwoColours, which paints the left and right halves in two
 * known colours. Outputs are sampled with PixelOf away from the colour edge and compared per
 * channel. The constructor gives each test its own temporary directory and an empty main topology,
 * and Dispose clears the topology and deletes the directory. Run wires one chain, runs it to the
 * end with one worker and clears the topology again, so one test can run several chains in turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using LibAvWrap;
using VideoLib;
using VideoLib.Frames;
using VideoLib.LibAv;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    public class LibAvTests : IDisposable
    {
        /// <summary>
        /// A GUID in N form names a new directory for each instance, and xUnit creates one instance
        /// per test, so tests share no files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "libav-" + Guid.NewGuid().ToString("N"));

        public LibAvTests()
        {
            Directory.CreateDirectory(dir);
            Topology.MainInstance.Clear();
        }

        public void Dispose()
        {
            Topology.MainInstance.Clear();
            Directory.Delete(dir, true);
        }

        static void Run(params object[] chain)
        {
            Topology.MainInstance.Connect(chain);
            VideoLibTests.RunToEnd(new SimpleDequeScheduler(Topology.MainInstance), 1);
            // Cleared after the run as well, so the second chain of
            // SourceDecodesEveryFrameThenEnds starts from an empty graph.
            Topology.MainInstance.Clear();
        }

        /// <summary>
        /// A w x h frame, its left half one colour and its right half another, given as
        /// (r, g, b) and written in the byte order of format (RGB24, BGR24 or BGRA32).
        /// </summary>
        static BitmapFrame TwoColours(PixelFormat format, int w, int h, int seq, Color left, Color right)
        {
            var f = new BitmapFrame(w, h, format) { SequenceNumber = seq };
            int bpp = PixelFormatUtils.BytesPerPixel(format);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Columns below w / 2 take left: for w = 64, columns 0..31 are left and 32..63
                    // are right.
                    var c = x < w / 2 ? left : right;
                    int i = y * f.Stride + x * bpp;
                    // RGB24 stores R first; BGR24 and BGRA32 store B first, and the 4-byte format
                    // gets an opaque alpha of 255.
                    bool rgb = format == PixelFormat.RGB24;
                    f.Data[i] = rgb ? c.R : c.B;
                    f.Data[i + 1] = c.G;
                    f.Data[i + 2] = rgb ? c.B : c.R;
                    if (bpp == 4) f.Data[i + 3] = 255;
                }
            return f;
        }

        /// <summary>(r, g, b) of pixel (x, y) of an RGB24, BGR24 or BGRA32 frame.</summary>
        static Color PixelOf(BitmapFrame f, int x, int y)
        {
            int i = y * f.Stride + x * PixelFormatUtils.BytesPerPixel(f.Format);
            return f.Format == PixelFormat.RGB24
                ? Color.FromArgb(f.Data[i], f.Data[i + 1], f.Data[i + 2])
                : Color.FromArgb(f.Data[i + 2], f.Data[i + 1], f.Data[i]);
        }

        static void AssertNear(Color expected, Color actual, int tolerance)
        {
            // Alpha is ignored; each of R, G and B may differ by up to tolerance.
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                        && Math.Abs(expected.B - actual.B) <= tolerance, string.Format("expected {0}, got {1}", expected, actual));
        }

        static readonly Color Orange = Color.FromArgb(230, 120, 20), Blue = Color.FromArgb(30, 60, 210);

        /// <summary>The recorder's chain: RGB24 camera frames -> LibAvConvert(BGRA32) -> ImageSequenceSink PNGs.</summary>
        [Fact]
        public void ConvertTurnsRgb24IntoSavableBgra32()
        {
            var frames = new List<Frame>();
            for (int i = 0; i < 2; i++) frames.Add(TwoColours(PixelFormat.RGB24, 64, 48, i, Orange, Blue));
            Run(new FrameSource(frames), new LibAvConvert(PixelFormat.BGRA32), new ImageSequenceSink(Path.Combine(dir, "rgb-{0}.png")));

            for (int i = 0; i < 2; i++)
                using (var png = new Bitmap(Path.Combine(dir, "rgb-" + i + ".png")))
                {
                    Assert.Equal(new Size(64, 48), png.Size);
                    // Points (5, 5) and (60, 40) lie inside each half, away from the edge at
                    // column 32, and the PNG reads back fully opaque.
                    Assert.Equal(Color.FromArgb(255, Orange), png.GetPixel(5, 5));
                    Assert.Equal(Color.FromArgb(255, Blue), png.GetPixel(60, 40));
                }
        }

        /// <summary>Format and size at once: BGR24 64x48 -> RGB24 32x24, bilinear.</summary>
        [Fact]
        public void ConvertScalesBgr24ToRgb24()
        {
            var sink = new FrameSink();
            var convert = new LibAvConvert(new Size(32, 24)) { OutFormat = PixelFormat.RGB24, Mode = ResamplingMode.Bilinear };
            Run(new FrameSource(new Frame[] { TwoColours(PixelFormat.BGR24, 64, 48, 7, Orange, Blue) }), convert, sink);

            var f = Assert.Single(sink.Frames);
            // Sequence number 7 passes through the conversion.
            Assert.Equal(new object[] { 32, 24, PixelFormat.RGB24, 7 }, new object[] { f.Width, f.Height, f.Format, f.SequenceNumber });
            // Output columns 4 and 28 scale from source columns near 8 and 56. That keeps them far
            // from the output's colour edge at column 16, where bilinear sampling mixes both
            // colours, and a tolerance of 3 covers rounding.
            AssertNear(Orange, PixelOf(f, 4, 12), 3);
            AssertNear(Blue, PixelOf(f, 28, 12), 3);
        }

        /// <summary>
        /// Encodes three frames to MPEG-2 with B-frames (.vob), so the encoder holds frames back
        /// until it is flushed; the file has one 64x48 video stream of three packets.
        /// </summary>
        [Fact]
        public void SinkWritesEveryFrame()
        {
            string file = Path.Combine(dir, "out.vob");
            var frames = new List<Frame>();
            for (int i = 0; i < 3; i++) frames.Add(TwoColours(PixelFormat.BGR24, 64, 48, i, Orange, Blue));
            Run(new FrameSource(frames), new LibAvSink(file));

            var ctx = new LibAvFormatContext(file);
            // The written file is opened again as input; a zero pointer would mean it failed to
            // open.
            Assert.NotEqual(IntPtr.Zero, ctx.IntPointer);
            Assert.True(ctx.FindStreamInfo() >= 0);
            int video = ctx.FindFirstVideoStream();
            Assert.True(video >= 0);
            var codec = ctx.GetCodecContextForStream(video);
            Assert.Equal(new[] { 64, 48 }, new[] { codec.Width, codec.Height });
            int packets = 0;
            using (var packet = new LibAvPacket())
                while (ctx.ReadFrame(packet) >= 0)
                {
                    // Only video packets count, and each packet is freed before the next read.
                    if (packet.StreamIndex == video) packets++;
                    packet.Free();
                }
            ctx.CloseInputFile();
            // One packet per frame shows that the frames held back for B-frames were flushed at
            // the end.
            Assert.Equal(3, packets);
        }

        /// <summary>
        /// Writes three BGRA32 frames with LibAvSink (MPEG-2 with B-frames), then LibAvSource decodes them
        /// all, colours kept, ends the stream and stays finished.
        /// </summary>
        [Fact]
        public void SourceDecodesEveryFrameThenEnds()
        {
            string file = Path.Combine(dir, "in.vob");
            var frames = new List<Frame>();
            for (int i = 0; i < 3; i++) frames.Add(TwoColours(PixelFormat.BGRA32, 64, 48, i, Orange, Blue));
            Run(new FrameSource(frames), new LibAvSink(file));

            var sink = new FrameSink();
            var source = new LibAvSource(file) { FPS = 100 };
            Run(source, sink);

            Assert.True(sink.Ended);
            source.UpdateStatus();
            Assert.Equal(NodeStatus.Finished, source.Status);
            Assert.Equal(new[] { 0, 1, 2 }, sink.Frames.ConvertAll(f => f.SequenceNumber));
            foreach (var f in sink.Frames)
            {
                // Frames decode as BGR24 even though BGRA32 went in. A tolerance of 12 allows for
                // the lossy coding, and columns 8 and 56 stay 24 pixels from the edge.
                Assert.Equal(new object[] { 64, 48, PixelFormat.BGR24 }, new object[] { f.Width, f.Height, f.Format });
                AssertNear(Orange, PixelOf(f, 8, 24), 12);
                AssertNear(Blue, PixelOf(f, 56, 24), 12);
            }
        }

        /// <summary>MXF takes no 10 fps video: WriteHeader returns the muxer's error.</summary>
        [Fact]
        public void WriteHeaderReturnsItsError()
        {
            string file = Path.Combine(dir, "out.mxf");
            // GuessType chooses the muxer from the .mxf file name.
            using (var ctx = new LibAvFormatContext { Filename = file, OutputFormat = LibAvUtils.GuessType("", file, "") })
            {
                var codec = ctx.CreateNewStream(0).Codec;
                codec.CodecId = CodecID.MPEG2VIDEO;
                codec.MediaType = MediaType.Video;
                codec.Width = 64;
                codec.Height = 48;
                codec.PixFmt = LibAvWrap.PixelFormat.Yuv420P;
                // A time base of 1/10 is 10 frames per second; a negative WriteHeader result is
                // the muxer's error.
                codec.SetTimeBase(1, 10);
                Assert.True(ctx.WriteHeader() < 0);
            }
        }

        /// <summary>A frame over a buffer of the caller's (FillPicStruct) frees its own struct when disposed.</summary>
        [Fact]
        public void FrameOverOutsideBufferFreesItsStruct()
        {
            // 9216 bytes hold one 64x48 picture of 3-byte Bgr24 pixels.
            IntPtr buf = Marshal.AllocHGlobal(64 * 48 * 3);
            var frame = new LibAvFrame();
            frame.FillPicStruct(buf, LibAvWrap.PixelFormat.Bgr24, 64, 48);
            Assert.Equal(buf, frame.Scan0);
            frame.Dispose();
            Assert.Equal(IntPtr.Zero, frame.IntPointer);
            // The buffer belongs to the caller and is freed only after the frame is disposed.
            Marshal.FreeHGlobal(buf);
        }
    }
}
