/*
 * Tests schedulers, raw-file I/O, allocators and the partition solver. MakeRawInput writes small
 * numbered Grey8 raw frames into a new temporary directory; each graph reads them through
 * RawSource with an {0:0000} pattern and writes through RawSink, and the tests count or compare
 * the files written. RunToEnd also drives the graphs of VideoLibNodeTests, and CreateScheduler
 * maps a name to a scheduler type, so one theory runs the same graph on each scheduler.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using VideoLib;
using VideoLib.Filters;
using VideoLib.Frames;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using VideoLib.Sources;
using VideoLib.Utils;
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
            // The 60 s limit turns a Join that hangs into a failed assertion instead of a test
            // that never ends.
            Assert.True(Task.Run(() => scheduler.Join()).Wait(TimeSpan.FromSeconds(60)), "Join did not return");
        }

        internal static Scheduler CreateScheduler(string name, Topology topology)
        {
            switch (name)
            {
                case "SimpleDeque": return new SimpleDequeScheduler(topology);
                case "SimpleQueue": return new SimpleQueueScheduler(topology);
                case "SimpleQueue2": return new SimpleQueueScheduler2(topology);
                case "Baseline": return new BaselineScheduler(topology);
                case "Static": return new StaticScheduler(topology);
                case "Static2": return new StaticScheduler2(topology);
                case "CudaAware": return new CudaAwareScheduler(topology);
                // Any name not listed, such as "Modular", gets a modular scheduler with two shared
                // workers.
                default: return new ModularScheduler(topology, new StatusWorkQueue(), new SharedWorkQueue(2));
            }
        }

        [Theory]
        [InlineData("SimpleDeque")] [InlineData("SimpleQueue")] [InlineData("SimpleQueue2")] [InlineData("Baseline")]
        [InlineData("Static")] [InlineData("Static2")] [InlineData("CudaAware")] [InlineData("Modular")]
        public void EverySchedulerRunsAGraphWhoseBuffersFillToTheEnd(string name)
        {
            // Each scheduler runs the graph twice, profiling off and then on, each pass on a fresh
            // input directory.
            foreach (bool profiling in new[] { false, true })
            {
                string dir = MakeRawInput(8);
                Topology.MainInstance.Clear();
                var topology = Topology.MainInstance;
                // The source is unpaced, so the slow sink's input buffer fills and the source blocks.
                var source = new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 100000, LastNumber = 7 };
                topology.Connect(source, new ConvertFilter(PixelFormat.Grey16), new RawSink(Path.Combine(dir, "out-{0:0000}.raw")));

                var scheduler = CreateScheduler(name, topology);
                scheduler.Profiling = profiling;
                RunToEnd(scheduler, 3);

                Assert.Equal(8, Directory.GetFiles(dir, "out-*.raw").Length);
                var last = RawSource.LoadFrameFromFile(Path.Combine(dir, "out-0007.raw"));
                Assert.Equal(PixelFormat.Grey16, last.Format);
                // Pixel (3, 1) sits 2 × 3 = 6 bytes into row 1 and holds 77; × 257 maps 8-bit
                // values exactly onto 16 bits, for example 255 × 257 = 65535.
                Assert.Equal((10 * 7 + 7) * 257, BitConverter.ToUInt16(last.Data, last.Stride + 6));   // Grey8 scaled to 16 bits
            }

            // A source slower than the workers' 100 ms waits leaves them idle between frames.
            string slow = MakeRawInput(2);
            Topology.MainInstance.Clear();
            // At 4 frames per second the frames are 250 ms apart.
            Topology.MainInstance.Connect(new RawSource(Path.Combine(slow, "in-{0:0000}.raw")) { FPS = 4, LastNumber = 1 },
                new RawSink(Path.Combine(slow, "out-{0:0000}.raw")));
            RunToEnd(CreateScheduler(name, Topology.MainInstance), 3);
            Assert.Equal(2, Directory.GetFiles(slow, "out-*.raw").Length);
        }

        [Theory]
        [InlineData("Static")] [InlineData("Static2")]
        public void StaticSchedulersRebalanceASingleWorker(string name)
        {
            // The affinity daemon rebalances the profiled nodes after 7 s; the source runs 8 s.
            string dir = MakeRawInput(4);
            Topology.MainInstance.Clear();
            Topology.MainInstance.Connect(new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 0.5f, LastNumber = 3 },
                new RawSink(Path.Combine(dir, "out-{0:0000}.raw")));
            var scheduler = CreateScheduler(name, Topology.MainInstance);
            scheduler.Profiling = true;
            // A single worker has to run both the source and the sink.
            RunToEnd(scheduler, 1);
            Assert.Equal(4, Directory.GetFiles(dir, "out-*.raw").Length);
        }

        [Fact]
        public void ARemovedNodeLeavesNoEdgesBehind()
        {
            string dir = MakeRawInput(4);
            Topology.MainInstance.Clear();
            var topology = Topology.MainInstance;
            var source = new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 200, LastNumber = 3 };
            var convert = new ConvertFilter(PixelFormat.Grey16);
            topology.Connect(source, convert);
            // Clearing Topology detaches the convert node, so the source feeds only the sink
            // connected next.
            convert.Topology = null;   // taken out again; its input would fill and block the source
            topology.Connect(source, new RawSink(Path.Combine(dir, "out-{0:0000}.raw")));

            RunToEnd(new SimpleDequeScheduler(topology));
            Assert.Equal(4, Directory.GetFiles(dir, "out-*.raw").Length);
        }

        [Fact]
        public void AllocatorsTakeArraysBackAfterFreeAll()
        {
            foreach (var allocator in new MemoryAllocator[] { new MemoryPoolAllocator(), new MultiMemoryPoolAllocator() })
            {
                byte[] array = allocator.AllocArray(16);
                allocator.FreeAll();
                allocator.FreeArray(array);
                // After FreeAll, an array handed back is expected to be reused for the next
                // request of the same size.
                Assert.Same(array, allocator.AllocArray(16));
            }
        }

        [Fact]
        public void BruteForceSolverAssignsLargeCosts()
        {
            var costs = new System.Collections.Generic.Dictionary<object, double> { { "a", 3e6 }, { "b", 2e6 }, { "c", 1e6 } };
            var map = new BruteForcePartitionSolver().FindOptimalAffinity(2, costs, new System.Collections.Generic.HashSet<object>());
            // Costs of 3e6 against 2e6 + 1e6 split evenly, so a should sit alone and b share with
            // c.
            Assert.Equal(3, map.Count);
            Assert.True(map["a"] != map["b"] && map["b"] == map["c"]);
        }

        [Fact]
        public void StopEndsALoopingSourcesRun()
        {
            string dir = MakeRawInput(2);
            Topology.MainInstance.Clear();
            var topology = Topology.MainInstance;
            // Loop keeps the source running, so Join can only return after Stop.
            var source = new RawSource(Path.Combine(dir, "in-{0:0000}.raw")) { FPS = 100, LastNumber = 1, Loop = true };
            topology.Connect(source, new RawSink(Path.Combine(dir, "out-{0:0000}.raw")));
            var scheduler = new ModularScheduler(topology, new StatusWorkQueue(), new SharedWorkQueue(2));
            scheduler.Setup();
            scheduler.StartWorkers(2);
            var join = Task.Run(() => scheduler.Join());
            System.Threading.Thread.Sleep(300);
            // After 300 ms the run must still be going.
            Assert.False(join.IsCompleted);

            scheduler.Stop();
            Assert.True(join.Wait(TimeSpan.FromSeconds(10)), "Join did not return after Stop");
            Assert.Equal(SchedulerStatus.Stopped, scheduler.Status);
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
            // The two cases try Async alone and BufferFrames alone.
            topology.Connect(source, new RawSink(Path.Combine(dir, "out", "{0:0000}.raw")) { Async = async, BufferFrames = buffered });

            RunToEnd(new SimpleDequeScheduler(topology));

            // Each output file must match its input byte for byte, since both are written by the
            // same raw format.
            for (int i = 0; i < 4; i++)
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, string.Format("in-{0:0000}.raw", i))),
                    File.ReadAllBytes(Path.Combine(dir, "out", string.Format("{0:0000}.raw", i))));
        }
    }
}
