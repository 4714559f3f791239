using System;
using System.IO;
using System.Threading.Tasks;
using VideoLib;
using VideoLib.Filters;
using VideoLib.Frames;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using VideoLib.Sources;
using Xunit;

namespace RGBZcamera.Tests
{
    public class VideoLibTests
    {
        /// <summary>Writes Grey8 frames 0..count-1 of 4x2 pixels, pixel (x, y) = 10 * frame + x + 4 * y.</summary>
        internal static string MakeRawInput(int count)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rgbz-" + Guid.NewGuid().ToString("N"));
            for (int i = 0; i < count; i++)
            {
                var frame = new BitmapFrame(4, 2, PixelFormat.Grey8);
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 4; x++)
                        frame.Data[y * frame.Stride + x] = (byte)(10 * i + x + 4 * y);
                RawSink.SaveFrameToFile(frame, Path.Combine(dir, string.Format("in-{0:0000}.raw", i)));
            }
            return dir;
        }

        internal static void RunToEnd(Scheduler scheduler, int workers = 4)
        {
            scheduler.Setup();
            scheduler.StartWorkers(workers);
            Assert.True(Task.Run(() => scheduler.Join()).Wait(TimeSpan.FromSeconds(60)), "Join did not return");
        }

        [Fact]
        public void RawSourceConvertRawSinkGraphRunsToTheEnd()
        {
            string dir = MakeRawInput(3);
            Topology.MainInstance.Clear();
            var topology = Topology.MainInstance;
            var source = new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 200, LastNumber = 2 };
            topology.Connect(source, new ConvertFilter(PixelFormat.Grey16), new RawSink(Path.Combine(dir, "out-{0:0000}.raw")));

            RunToEnd(new SimpleDequeScheduler(topology) { Profiling = true });

            for (int i = 0; i < 3; i++)
            {
                var frame = RawSource.LoadFrameFromFile(Path.Combine(dir, string.Format("out-{0:0000}.raw", i)));
                Assert.Equal(PixelFormat.Grey16, frame.Format);
                Assert.Equal((10 * i + 7) * 257, BitConverter.ToUInt16(frame.Data, frame.Stride + 6));
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void RawSinkWritesEveryFrameAsyncOrBuffered(bool async, bool buffered)
        {
            string dir = MakeRawInput(4);
            Topology.MainInstance.Clear();
            var topology = Topology.MainInstance;
            var source = new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 200, LastNumber = 3 };
            topology.Connect(source, new RawSink(Path.Combine(dir, "out", "{0:0000}.raw")) { Async = async, BufferFrames = buffered });

            RunToEnd(new SimpleDequeScheduler(topology));

            for (int i = 0; i < 4; i++)
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, string.Format("in-{0:0000}.raw", i))),
                    File.ReadAllBytes(Path.Combine(dir, "out", string.Format("{0:0000}.raw", i))));
        }
    }
}
