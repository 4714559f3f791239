/*
 * Tests single VideoLib nodes, frames, pins, allocators and WinForms controls. Most graph tests
 * clear Topology.MainInstance, wire a FrameSource through the node under test into a FrameSink
 * (via Pipe, or Connect on named pins), run the graph to its end and compare the sink's frames
 * with values worked out from MakeFrame's byte pattern. Topology.MainInstance and
 * BitmapFrame.Allocator are static, so a test clears or restores them before other tests rely on
 * them. Some tests skip the scheduler and feed a pin directly through NewFrameListener, then call
 * Process or GetFrame themselves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VideoLib;
using VideoLib.Filters;
using VideoLib.Frames;
using VideoLib.Parameters;
using VideoLib.Scheduling;
using VideoLib.Sinks;
using VideoLib.Sources;
using VideoLib.Utils;
using Xunit;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Tests
{
    public class VideoLibNodeTests
    {
        /// <summary>
        /// Records each left frame it is asked to draw, and fails the test if the two frames of one
        /// call carry different sequence numbers; its Disposed accessors keep no handlers, so that
        /// event never fires.
        /// </summary>
        class StereoControl : IStereoVideoControl
        {
            public List<BitmapFrame> Left = new List<BitmapFrame>();
            public void Draw(BitmapFrame l, BitmapFrame r, string caption) { Left.Add(l); Assert.Equal(l.SequenceNumber, r.SequenceNumber); }
            public event EventHandler Disposed { add { } remove { } }
        }

        /// <summary>
        /// One parameter of each kind for ParameterControl: a bool, a ranged int and a string; the
        /// ParameterControl test expects exactly one check box and one scroll bar from them.
        /// </summary>
        class Settings
        {
            [Parameter] public bool Enabled { get; set; }
            [Parameter(Minimum = 0, Maximum = 10)] public int Level { get; set; }
            [Parameter] public string Label { get; set; }
        }

        /// <summary>A frame whose bytes are value + index.</summary>
        static BitmapFrame MakeFrame(int w, int h, PixelFormat format, int seq, int value = 0)
        {
            // Each byte is (byte)(value + i) and wraps past 255; for example, value 100 on a 4x1
            // Grey8 frame gives 100, 101, 102, 103, and a 2x1 BGRA32 frame holds 0..7, so its
            // alpha bytes are 3 and 7.
            var frame = new BitmapFrame(w, h, format) { SequenceNumber = seq };
            for (int i = 0; i < frame.Data.Length; i++) frame.Data[i] = (byte)(value + i);
            return frame;
        }

        /// <summary>
        /// The cast relies on Connect returning the last node it is given, here the new sink.
        /// </summary>
        static FrameSink Pipe(Node filter, params Frame[] frames)
        {
            return (FrameSink)Topology.MainInstance.Connect(new FrameSource(frames), filter, new FrameSink());
        }

        /// <summary>One worker: with more, two transports from one output can overtake each other (a scheduler race).</summary>
        static void Run()
        {
            VideoLibTests.RunToEnd(new SimpleDequeScheduler(Topology.MainInstance), 1);
        }

        [Fact]
        public void ConvertFilterScalesTypesGreysColourAndExpandsGreyToBgra()
        {
            // Without Clear, nodes left in the shared topology by earlier tests would run again in
            // this graph.
            Topology.MainInstance.Clear();
            var grey16 = new BitmapFrame(2, 1, PixelFormat.Grey16);
            BitConverter.GetBytes((ushort)1000).CopyTo(grey16.Data, 0);   // 1 m of depth
            BitConverter.GetBytes((ushort)20000).CopyTo(grey16.Data, 2);  // 20 m: clamped
            // A 16-bit depth of 1000 times 6.5536 gives 6553.6 of 65535, and 6553.6 / 65535 × 255
            // ≈ 25.5 rounds to 26; 20000 × 6.5536 exceeds 65535 and saturates at 255, so 10000
            // depth units span the full range.
            var depth = Pipe(new ConvertFilter(PixelFormat.BGRA32) { ScaleFactor = 65536f / 10000 }, grey16);
            var bgr = MakeFrame(1, 1, PixelFormat.BGR24, 0);
            bgr.Data[0] = 255; bgr.Data[1] = 0; bgr.Data[2] = 0;          // pure blue
            var grey = Pipe(new ConvertFilter(PixelFormat.Grey8), bgr);
            // Clamp is off, so 2 × 103 + 51 = 257 comes out as 257 mod 256 = 1 instead of
            // saturating.
            var wrap = Pipe(new ConvertFilter(PixelFormat.Byte) { ScaleFactor = 2, Offset = 0.2f, Clamp = false }, MakeFrame(4, 1, PixelFormat.Grey8, 0, 100));
            Run();

            // Grey expands to BGRA as three equal colour bytes and an alpha of 255.
            Assert.Equal(new byte[] { 26, 26, 26, 255, 255, 255, 255, 255 }, depth.Frames[0].Data);
            Assert.Equal(PixelFormat.Grey8, grey.Frames[0].Format);
            // 29 fits the BT.601 weight of blue, 0.114 × 255 ≈ 29.
            Assert.Equal(29, grey.Frames[0].Data[0]);
            // (v/255*2 + 0.2)*255 = 2v + 51 for v = 100..103, the last wrapped
            Assert.Equal(new byte[] { 251, 253, 255, 1 }, wrap.Frames[0].Data);
        }

        [Fact]
        public void CropResampleFloatToGreyAndAlphaExtractorMakeTheirFrames()
        {
            Topology.MainInstance.Clear();
            // With 4-byte rows, pixel (1, 1) is byte 5, so the 2x1 crop holds 5 and 6 and keeps
            // sequence number 5.
            var crop = Pipe(new CropFilter { TopLeft = new Point(1, 1), Size = new Size(2, 1) }, MakeFrame(4, 3, PixelFormat.Grey8, 5));
            // the same rectangle by its right and bottom coordinates, and by its margins
            var cropTo = Pipe(new CropFilter { Left = 1, Top = 1, Right = 3, Bottom = 2 }, MakeFrame(4, 3, PixelFormat.Grey8, 5));
            // Margins of 1 on each side leave 4 − 2 = 2 columns and 3 − 2 = 1 row, the same
            // rectangle as the other two crops.
            var cropRel = Pipe(new CropFilter { RelRect = new Rectangle(1, 1, 1, 1) }, MakeFrame(4, 3, PixelFormat.Grey8, 5));
            // Only the output size is checked, not the sampled pixels.
            var resample = Pipe(new ResamplingFilter(4, 4) { Mode = ResamplingMode.NearestNeighbour }, MakeFrame(8, 8, PixelFormat.BGR24, 0));
            var floats = new BitmapFrame(2, 1, PixelFormat.Float);
            BitConverter.GetBytes(0.25f).CopyTo(floats.Data, 0);
            BitConverter.GetBytes(9f).CopyTo(floats.Data, 4);
            // 0.25 × 100 = 25, while 9 × 100 = 900 saturates at 255.
            var toGrey = Pipe(new FloatToGreyNode { ScaleFactor = 100 }, floats);
            var alpha = Pipe(new AlphaExtractor(), MakeFrame(2, 1, PixelFormat.BGRA32, 0));
            Run();

            Assert.Equal(new[] { 2, 1, 5 }, new[] { crop.Frames[0].Width, crop.Frames[0].Height, crop.Frames[0].SequenceNumber });
            Assert.Equal(new byte[] { 5, 6 }, crop.Frames[0].Data.Take(2));
            foreach (var other in new[] { cropTo, cropRel })
                Assert.Equal(new[] { 2, 1, 5, 6 }, new[] { other.Frames[0].Width, other.Frames[0].Height, other.Frames[0].Data[0], other.Frames[0].Data[1] });
            Assert.Equal(new[] { 4, 4 }, new[] { resample.Frames[0].Width, resample.Frames[0].Height });
            Assert.Equal(new byte[] { 25, 255 }, toGrey.Frames[0].Data.Take(2));
            Assert.Equal(new byte[] { 3, 7 }, alpha.Frames[0].Data.Take(2));
        }

        [Fact]
        public void DelayFilterPassesAllFramesThenTheEnd()
        {
            Topology.MainInstance.Clear();
            // A delay of one frame holds one frame back, yet all three inputs still arrive before
            // the end of the stream.
            var delayed = Pipe(new DelayFilter(1), MakeFrame(4, 1, PixelFormat.Grey8, 0), MakeFrame(4, 1, PixelFormat.Grey8, 1), MakeFrame(4, 1, PixelFormat.Grey8, 2));
            // DuplicateFirst fills the delay with a second copy of frame 0, so two inputs give
            // three outputs: 0, 0, 1.
            var duplicated = Pipe(new DelayFilter(1) { DuplicateFirst = true }, MakeFrame(4, 1, PixelFormat.Grey8, 0), MakeFrame(4, 1, PixelFormat.Grey8, 1));
            // Each input's data byte equals its number, so the data of an output shows which input
            // it came from.
            var renumbered = Pipe(new DelayFilter(2) { Renumber = true }, Enumerable.Range(0, 5).Select(i => MakeFrame(4, 1, PixelFormat.Grey8, i, i)).ToArray());
            Run();

            Assert.Equal(new[] { 0, 1, 2 }, delayed.Frames.Select(f => f.SequenceNumber));
            Assert.Equal(new[] { 0, 0, 1 }, duplicated.Frames.Select(f => f.SequenceNumber));
            // frames 0..2 under the numbers of inputs 2..4; no number twice
            Assert.Equal(new[] { 2, 3, 4 }, renumbered.Frames.Select(f => f.SequenceNumber));
            Assert.Equal(new byte[] { 0, 1, 2 }, renumbered.Frames.Select(f => f.Data[0]));
            Assert.True(renumbered.Ended);
        }

        [Fact]
        public void DiffSwitchSyncAndAnaglyphCombineTheirInputs()
        {
            var topology = Topology.MainInstance;
            topology.Clear();
            var diff = new DiffFilter { Scale = 2, Offset = 0.2 };
            topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 0, 100)), diff["in0"]);
            topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 0, 90)), diff["in1"]);
            var diffOut = (FrameSink)topology.Connect(diff, new FrameSink());

            // SelectedOutput 1 sends every frame to videoOut1 and none to videoOut0.
            var sw = new SwitchFilter(2, "video") { SelectedOutput = 1 };
            topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 0), MakeFrame(4, 1, PixelFormat.Grey8, 1)), sw["videoIn"]);
            var off = (FrameSink)topology.Connect(sw["videoOut0"], new FrameSink());
            var on = (FrameSink)topology.Connect(sw["videoOut1"], new FrameSink());
            // With MultipleOutputs, SelectedOutput 3 (bits 0 and 1) is expected to feed both
            // outputs.
            var both = new SwitchFilter(2, "video") { MultipleOutputs = true, SelectedOutput = 3 };
            topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 0, 9)), both["videoIn"]);
            var both0 = (FrameSink)topology.Connect(both["videoOut0"], new FrameSink());
            var both1 = (FrameSink)topology.Connect(both["videoOut1"], new FrameSink());

            // The sync pairs the left and right frames, both numbered 0, before they reach the
            // anaglyph's inL and inR.
            var sync = new SyncFilter(2);
            var anaglyph = new AnaglyphFilter(AnaglyphMethod.Colour);
            // The alpha bytes start at 0, so the 255 in the output must come from the filter
            // itself.
            var left = MakeFrame(1, 1, PixelFormat.BGRA32, 0); left.Data[0] = 10; left.Data[1] = 20; left.Data[2] = 30; left.Data[3] = 0;
            var right = MakeFrame(1, 1, PixelFormat.BGRA32, 0); right.Data[0] = 40; right.Data[1] = 50; right.Data[2] = 60; right.Data[3] = 0;
            topology.Connect(new FrameSource(left), sync["in0"]);
            topology.Connect(new FrameSource(right), sync["in1"]);
            topology.Connect(sync["out0"], anaglyph["inL"]);
            topology.Connect(sync["out1"], anaglyph["inR"]);
            var red = (FrameSink)topology.Connect(anaglyph, new FrameSink());
            Run();

            // ((100 - 90) / 255 * 2 + 0.2) * 255 = 71
            Assert.Equal(new byte[] { 71, 71, 71, 71 }, diffOut.Frames[0].Data);
            Assert.Empty(off.Frames);
            Assert.Equal(new[] { 0, 1 }, on.Frames.Select(f => f.SequenceNumber));
            // each output has a frame of its own
            Assert.NotSame(both0.Frames.Single(), both1.Frames.Single());
            Assert.Equal(both0.Frames[0].Data, both1.Frames[0].Data);
            // The colour anaglyph takes blue and green (40, 50) from the right frame and red (30)
            // from the left, and sets alpha to 255.
            Assert.Equal(new byte[] { 40, 50, 30, 255 }, red.Frames[0].Data);
        }

        [Fact]
        public void ImageSequenceRoundTripAndSingleImageSource()
        {
            // A fresh directory per run keeps files from other runs out of the sequence.
            string dir = Path.Combine(Path.GetTempPath(), "rgbz-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The files are named by sequence number, in-0.png and in-1.png, which is the order
            // the source reads them back in.
            var pngs = new[] { MakeFrame(8, 6, PixelFormat.Grey8, 0), MakeFrame(8, 6, PixelFormat.BGR24, 1, 7) };
            foreach (var f in pngs)
                using (var bitmap = f.Bitmap) bitmap.Save(Path.Combine(dir, string.Format("in-{0}.png", f.SequenceNumber)));

            Topology.MainInstance.Clear();
            Topology.MainInstance.Connect(new ImageSequenceSource(Path.Combine(dir, "in-{0}.png")) { FPS = 100 },
                new ImageSequenceSink(Path.Combine(dir, "out", "{0}.png")));
            Run();
            foreach (var f in pngs)
            {
                var loaded = new BitmapFrame(new Bitmap(Path.Combine(dir, "out", f.SequenceNumber + ".png")));
                Assert.Equal(f.Format, loaded.Format);
                // Only six rows at the saved frame's stride are compared, so any bytes past the
                // last row are ignored.
                Assert.Equal(f.Data.Take(f.Stride * 6), loaded.Data.Take(f.Stride * 6));
            }

            Topology.MainInstance.Clear();
            // A single image source keeps emitting frames and does not end on its own, so the test
            // polls for up to 100 × 50 ms and then calls Stop instead of Join.
            var sink = (FrameSink)Topology.MainInstance.Connect(new SingleImageSource(Path.Combine(dir, "in-1.png")) { FPS = 100 }, new FrameSink());
            var scheduler = new SimpleDequeScheduler(Topology.MainInstance);
            scheduler.Setup();
            scheduler.StartWorkers(1);
            for (int i = 0; i < 100 && sink.Frames.Count < 3; i++) Thread.Sleep(50);
            scheduler.Stop();
            Assert.True(sink.Frames.Count >= 3);
            // The third frame still carries the same bytes as the image.
            Assert.Equal(pngs[1].Data, sink.Frames[2].Data);
        }

        [Fact]
        public void DisplaysShowTheirFrames()
        {
            var topology = Topology.MainInstance;
            topology.Clear();
            var frame = MakeFrame(64, 48, PixelFormat.BGR24, 0);
            // Each BGR24 pixel becomes blue 0, green 0, red 200.
            for (int i = 0; i < frame.Data.Length; i += 3) { frame.Data[i] = 0; frame.Data[i + 1] = 0; frame.Data[i + 2] = 200; }
            // Drawing a panel that sits on no form must not throw; nothing else is checked here.
            using (var lone = new VideoPanel())   // outside any Form
            using (var shown = new Bitmap(lone.Width, lone.Height))
                lone.DrawToBitmap(shown, new Rectangle(0, 0, lone.Width, lone.Height));
            using (var form = new Form())
            {
                var panel = new VideoPanel();
                form.Controls.Add(panel);
                form.Show();
                topology.Connect(new FrameSource(frame), new VideoDisplay(panel, "red"));
                topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 0)), new NullVideoDisplay(panel, "null"));
                var stereo = new StereoControl();
                var stereoDisplay = new StereoVideoDisplay(stereo, "stereo");
                // Both sides carry number 3, so StereoControl's check on matching numbers holds.
                topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 3)), stereoDisplay["inL"]);
                topology.Connect(new FrameSource(MakeFrame(4, 1, PixelFormat.Grey8, 3)), stereoDisplay["inR"]);
                var scheduler = new SimpleDequeScheduler(topology);
                scheduler.Setup();
                scheduler.StartWorkers(1);
                // Join runs on another thread so that this thread, which owns the form, can keep
                // pumping messages with DoEvents for up to 200 × 20 ms.
                var join = new Thread(scheduler.Join);
                join.Start();
                for (int i = 0; i < 200 && join.IsAlive; i++) { Application.DoEvents(); Thread.Sleep(20); }
                Assert.False(join.IsAlive, "Join did not return");
                // One more pump handles drawing requested by the last frames before the pixels are
                // read.
                Application.DoEvents();

                Assert.Equal(new Size(64, 48), panel.VideoSize);
                using (var shown = new Bitmap(panel.Width, panel.Height))
                {
                    panel.DrawToBitmap(shown, new Rectangle(0, 0, panel.Width, panel.Height));
                    // Pixel (60, 44) lies inside the 64x48 image, near its far corner.
                    Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), shown.GetPixel(60, 44).ToArgb());
                }
                Assert.Equal(3, stereo.Left.Single().SequenceNumber);
            }

            // The form closes (disposing the panel) while the display takes its frame.
            var closing = new VideoPanel();
            var display = new VideoDisplay(closing, "closing");
            var pin = display.InputPins["in"];
            // With room for one frame, the frame delivered next fills the buffer.
            pin.BufferSize = 1;
            pin.NewFrameListener(this, new NewFrameEventArgs(MakeFrame(4, 1, PixelFormat.Grey8, 0)));
            // Taking the frame changes the pin's status, and this handler then disposes the panel
            // while Process is still running.
            pin.StatusChanged += (s, e) => closing.Dispose();
            display.Process();
            // The display is expected to end as Stopped rather than throw.
            Assert.Equal(NodeStatus.Stopped, display.Status);
        }

        [Fact]
        public void BitmapFramesOfEachAllocatorSurviveDisposeAndCollection()
        {
            foreach (var allocator in new MemoryAllocator[] { new BuiltinAllocator(), new MemoryPoolAllocator(), new MultiMemoryPoolAllocator() })
            {
                // The allocator is static, so every frame made in this pass, including those made
                // by the scheduler, comes from it.
                BitmapFrame.Allocator = allocator;
                Topology.MainInstance.Clear();
                var sink = Pipe(new ConvertFilter(PixelFormat.Grey16), MakeFrame(4, 2, PixelFormat.Grey8, 0), MakeFrame(4, 2, PixelFormat.Grey8, 1));
                Run();
                Assert.Equal(2, sink.Frames.Count);
                sink.Frames.ForEach(f => f.Dispose());
                // The arguments are width, stride, height and format (see the wide frame below),
                // so a stride of 1 cannot hold 4 pixels.
                Assert.Throws<ArgumentException>(() => new BitmapFrame(4, 1, 1, PixelFormat.Grey8));   // stride too small
                sink.Frames.Clear();
                // Dropping the frames and forcing a collection runs any finalizers of the disposed
                // frames while this allocator is still current.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Restoring the built-in allocator keeps the other tests off the pool allocators.
            BitmapFrame.Allocator = new BuiltinAllocator();
        }

        /// <summary>
        /// A subclass, used to check that Clone copies the data of derived frames.
        /// </summary>
        class TaggedFrame : BitmapFrame { public TaggedFrame() : base(2, 2, PixelFormat.Grey8) { } }

        [Fact]
        public void BitmapFrameCopiesKeepRowsAndCopySubclasses()
        {
            var source = MakeFrame(2, 2, PixelFormat.Grey8, 4);
            // 2 pixels wide with 8-byte rows; the expected bytes imply a source stride of 4, so
            // source row 1 (bytes 4, 5) must land at 8 and 9.
            Frame wide = new BitmapFrame(2, 8, 2, PixelFormat.Grey8);
            source.copyTo(ref wide);
            Assert.Equal(new byte[] { 0, 1, 4, 5 }, new[] { 0, 1, 8, 9 }.Select(i => ((BitmapFrame)wide).Data[i]));
            Frame taller = new BitmapFrame(2, 3, PixelFormat.Grey8);
            // Three rows cannot take a two-row source.
            Assert.Throws<ArgumentException>(() => source.copyTo(ref taller));

            var tagged = new TaggedFrame();
            tagged.Data[3] = 7;
            Assert.Equal(7, ((BitmapFrame)tagged.Clone()).Data[3]);
        }

        [Fact]
        public void InputPinAnnouncesEachHeadFrameOnce()
        {
            Topology.MainInstance.Clear();
            // The sink is never connected; only its input pin is used.
            var pin = new FrameSink().InputPins["in"];
            pin.BufferSize = 1;
            var announced = new List<Frame>();
            pin.NewFrame += (s, e) => announced.Add(e.Frame);
            var first = MakeFrame(1, 1, PixelFormat.Grey8, 0);
            var second = MakeFrame(1, 1, PixelFormat.Grey8, 1);
            pin.NewFrameListener(this, new NewFrameEventArgs(first));
            // the producer delivers the second frame just as the consumer has taken the first
            pin.StatusChanged += (s, e) => { if (e.NewStatus == PinStatus.Ready) pin.NewFrameListener(this, new NewFrameEventArgs(second)); };
            Assert.Same(first, pin.GetFrame());
            Assert.Equal(new Frame[] { first, second }, announced);
        }

        [Fact]
        public void ParameterControlEditsParameters()
        {
            var settings = new Settings { Level = 3 };
            using (var control = new ParameterControl())
            {
                control.LinkWithVariable(settings);
                // Every child's text colour must differ from the control's background.
                Assert.All(control.Controls.Cast<Control>(), c => Assert.NotEqual(control.BackColor, c.ForeColor));   // readable names
                var bar = control.Controls.OfType<HScrollBar>().Single();
                // the bar shows the value and reaches the whole range 0..10
                Assert.Equal(new[] { 3, 0, 10 }, new[] { bar.Value, bar.Minimum, bar.Maximum - bar.LargeChange + 1 });
                control.Controls.OfType<CheckBox>().Single().Checked = true;
                control.Controls.OfType<HScrollBar>().Single().Value = 7;
            }
            // The edits are read after the control is disposed, so they reach the object as the
            // controls change.
            Assert.True(settings.Enabled);
            Assert.Equal(7, settings.Level);
        }

        [Fact]
        public void NodePropertyGridListsNodesAndEditsTheSelectedOne()
        {
            Topology.MainInstance.Clear();
            // Neither node is connected; the grid is expected to list them from
            // Topology.MainInstance.Nodes in creation order.
            var delay = new DelayFilter(1) { Verbose = true };
            var convert = new ConvertFilter();
            using (var form = new Form())
            {
                var grid = new NodePropertyGrid();
                form.Controls.Add(grid);
                form.Show();
                grid.SetNodes(Topology.MainInstance.Nodes);
                Application.DoEvents();
                var combo = grid.Controls.OfType<ComboBox>().Single();
                var propertyGrid = grid.Controls.OfType<PropertyGrid>().Single();
                Assert.Equal(new INode[] { delay, convert }, combo.Items.Cast<INode>());
                // SetNodes selects the first node.
                Assert.Same(delay, propertyGrid.SelectedObject);

                // Reset (the grid's context menu) sets Verbose back to its default.
                var root = propertyGrid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                propertyGrid.SelectedGridItem = Descendants(root).First(g => g.Label == "Verbose");
                var menu = propertyGrid.ContextMenuStrip;
                menu.Show(propertyGrid, 0, 0);
                // The first menu item is expected to be Reset, which sets Verbose back to false.
                menu.Items[0].PerformClick();
                Assert.False(delay.Verbose);

                combo.SelectedIndex = 1;
                Assert.Same(convert, propertyGrid.SelectedObject);
            }
        }

        /// <summary>
        /// Flattens the grid items depth first, each item before its children.
        /// </summary>
        static IEnumerable<GridItem> Descendants(GridItem item)
        {
            return item.GridItems.Cast<GridItem>().SelectMany(g => new[] { g }.Concat(Descendants(g)));
        }

        [Fact]
        public void HalfFloatFramesRoundTripThroughRawFiles()
        {
            string file = Path.Combine(Path.GetTempPath(), "rgbz-" + Guid.NewGuid().ToString("N") + ".raw");
            // Four half-float channels are 8 bytes per pixel: 3 × 8 = 24 per row and 24 × 2 = 48
            // in all, with no padding.
            var half = MakeFrame(3, 2, PixelFormat.RGBA | PixelFormat.Half | PixelFormat.Alpha, 0);
            RawSink.SaveFrameToFile(half, file);
            var loaded = RawSource.LoadFrameFromFile(file);
            Assert.Equal(new[] { 24, 48 }, new[] { loaded.Stride, loaded.Data.Length });
            Assert.Equal(half.Data, loaded.Data);
        }

        [Fact]
        public void FrameRateCounterCountsFramesPerSecond()
        {
            // Each iteration takes at least 20 ms, so the true rate is at most about 50 per
            // second; the lower bound allows for sleeps that overshoot.
            var counter = new FrameRateCounter(0.2, 1.0);
            for (int i = 0; i < 30; i++) { Thread.Sleep(20); counter.NewFrame(); }
            Assert.InRange(counter.FPS, 30, 55);
        }
    }
}
