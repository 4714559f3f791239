using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RGBZcamera.Recorder;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Scheduling;
using VideoLib.Sources;
using Xunit;

namespace RGBZcamera.Tests
{
    /// <summary>Pushes the given frames, then the end of the stream.</summary>
    internal class FrameSource : Node
    {
        readonly Queue<Frame> frames;
        public FrameSource(IEnumerable<Frame> frames) { this.frames = new Queue<Frame>(frames); AddOutputPin("out"); }
        public FrameSource(params Frame[] frames) : this((IEnumerable<Frame>)frames) { }
        public override void Process()
        {
            if (frames.Count > 0) { PushFrame(frames.Dequeue()); return; }
            PushFrame(new EndOfStreamFrame());
            Status = NodeStatus.Finished;
        }
    }

    /// <summary>Keeps the frames it gets until the end of the stream.</summary>
    internal class FrameSink : Node
    {
        public List<BitmapFrame> Frames = new List<BitmapFrame>();
        public bool Ended;
        public FrameSink() { AddInputPin("in"); }
        public override void Process()
        {
            var frame = GetInputFrame("in");
            if (frame is EndOfStreamFrame) { Ended = true; Status = NodeStatus.Finished; }
            else Frames.Add((BitmapFrame)frame);
        }
    }

    /// <summary>Helpers the tests share: running graphs as the programs do, and reading what they wrote.</summary>
    internal static class TestGraph
    {
        /// <summary>
        /// Runs Topology.MainInstance to its end on the renderer's scheduler (GL work on the OpenGLWorkQueue, four workers),
        /// calling waiting (e.g. Application.DoEvents to keep forms responsive) every few milliseconds meanwhile.
        /// </summary>
        internal static void Run(Action waiting = null)
        {
            var scheduler = new ModularScheduler(Topology.MainInstance, new OpenGLWorkQueue(), new StatusWorkQueue(), new SharedWorkQueue(4));
            scheduler.Setup();
            scheduler.StartWorkers(4);
            var join = Task.Run(() => scheduler.Join());
            for (var end = DateTime.Now.AddSeconds(120); !join.Wait(5) && DateTime.Now < end; )
                if (waiting != null) waiting();
            Assert.True(join.IsCompleted, "Join did not return");
        }

        /// <summary>Reads each output's textures back into a sink of its own.</summary>
        internal static List<FrameSink> ReadBack(IEnumerable<OutputPin> outputs)
        {
            return outputs.Select(o => { var s = new FrameSink(); Topology.MainInstance.Connect(o, new TextureOutput(), s); return s; }).ToList();
        }

        /// <summary>Opens a program's window on an STA thread of its own, as its Main does, and returns it once it is shown.</summary>
        internal static T OpenWindow<T>(Func<T> create, out Thread ui) where T : Form
        {
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });
            T form = null;
            var shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                form = create();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(20000), "the window did not open");
            return form;
        }

        /// <summary>Closes a window that OpenWindow opened, as its close box does, and waits for its thread.</summary>
        internal static void CloseWindow(Form form, Thread ui)
        {
            form.Invoke((Action)form.Close);
            ui.Join();
        }

        /// <summary>Runs RecorderProgram.Start on its own thread as the Preview and Record buttons do, then Stop as the Stop button does.</summary>
        internal static void StartAndStop(RecorderForm form, Settings settings, bool record, int milliseconds)
        {
            Type program = typeof(RecorderForm).Assembly.GetType("RGBZcamera.Recorder.RecorderProgram");
            Exception error = null;
            var start = new Thread(() =>
            {
                try { program.GetMethod("Start").Invoke(null, new object[] { form, settings, record }); }
                catch (TargetInvocationException e) { error = e.InnerException; }
            });
            start.Start();
            Thread.Sleep(milliseconds);
            program.GetMethod("Stop").Invoke(null, new object[] { form });
            Assert.True(start.Join(5000), "Start did not return after Stop");
            Assert.Null(error);
        }

        /// <summary>The frames of one stream (stream-*.raw) of a recording, in order.</summary>
        internal static BitmapFrame[] Load(string dir, string stream)
        {
            return Directory.GetFiles(dir, stream + "-*.raw").OrderBy(f => f).Select(RawSource.LoadFrameFromFile).ToArray();
        }

        /// <summary>The value of a private instance field.</summary>
        internal static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}
