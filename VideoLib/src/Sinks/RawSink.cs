/*
 * Sink node that saves each incoming bitmap frame to its own file, named by filling the frame's
 * sequence number into a format string. A frame is written in one of three ways: directly inside
 * Process, by a background writer thread fed through a queue (Async only), or held in memory until
 * end of stream (BufferFrames). The queue, its lock and the closing flag are shared by Process,
 * the writer thread and Flush. Flush runs at end of stream and on Dispose and drains whatever is
 * left.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Sinks
{
    /// <summary>Writes frames to disk as raw files, in the layout that <see cref="Sources.RawSource"/> reads.</summary>
    public class RawSink : Node
    {
        /// <summary>
        /// Frames waiting to be written; also the monitor that the writer thread waits on and that
        /// Process and Flush pulse.
        /// </summary>
        private readonly Queue<BitmapFrame> pending = new Queue<BitmapFrame>();
        /// <summary>
        /// Started by the first queued frame in Async-only mode and never restarted; it stays null
        /// in the other modes, so Flush skips the join.
        /// </summary>
        private Thread writer;
        /// <summary>
        /// Set by Flush; from then on WriteFrames stops waiting and returns as soon as the queue is
        /// empty.
        /// </summary>
        private bool closing;

        /// <summary>Gets the filename template.</summary>
        public string Filenames { get; protected set; }

        [Description("Write frames to disk asynchronously")]
        public bool Async { get; set; }

        [Description("Buffer frames in memory to reduce chances of de-sync")]
        public bool BufferFrames { get; set; }

        public override string Name
        {
            // Fills the template with a sample number to get a readable file name, e.g.
            // "out/frame{0}.raw" gives "frame1234.raw".
            get { return string.Format("{0}({1})", base.Name, Path.GetFileName(string.Format(Filenames, 1234))); }
        }

        public RawSink(string filenames)
        {
            this.Filenames = filenames;
            AddInputPin("in");
        }

        public override void Process()
        {
            var frame = this.GetInputFrame("in");
            // Everything still pending is written before the node reports Finished.
            if (frame is EndOfStreamFrame)
            {
                Flush();
                Status = NodeStatus.Finished;
                return;
            }

            BitmapFrame bmpframe = CastFrameTo<BitmapFrame>(frame);
            if (!BufferFrames && !Async)
            {
                SaveFrameToFile(bmpframe, string.Format(Filenames, bmpframe.SequenceNumber));
                return;
            }

            lock (pending)
            {
                pending.Enqueue(bmpframe);
                // BufferFrames wins over Async: with both set, no thread starts and frames stay
                // queued until Flush.
                if (Async && !BufferFrames && writer == null)
                {
                    writer = new Thread(WriteFrames) { Name = Name, IsBackground = true };
                    writer.Start();
                }
                Monitor.Pulse(pending);
            }
        }

        /// <summary>Writes every frame still held in memory or queued for the writer thread.</summary>
        private void Flush()
        {
            lock (pending)
            {
                // Setting the flag under the lock and pulsing lets a writer blocked in
                // Monitor.Wait see it and leave once the queue is empty.
                closing = true;
                Monitor.Pulse(pending);
            }
            // The writer returns only when the queue is empty, so after an Async-only run the call
            // below finds nothing; in BufferFrames mode it writes every held frame on this thread.
            // A second Flush returns at once.
            if (writer != null)
                writer.Join();
            WriteFrames();
        }

        private void WriteFrames()
        {
            while (true)
            {
                BitmapFrame frame;
                lock (pending)
                {
                    // Re-checked after every wake-up; an empty queue with closing set is the only
                    // way out.
                    while (pending.Count == 0 && !closing)
                        Monitor.Wait(pending);
                    if (pending.Count == 0)
                        return;
                    frame = pending.Dequeue();
                }
                // Written outside the lock so Process can keep queueing meanwhile.
                SaveFrameToFile(frame, string.Format(Filenames, frame.SequenceNumber));
            }
        }

        public static void SaveFrameToFile(BitmapFrame frame, string filename)
        {
            DirectoryInfo di = new FileInfo(filename).Directory;
            // Missing folders are created; FileMode.Create then overwrites any file of the same
            // name.
            if (!di.Exists) di.Create();

            using (var writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write)))
            {
                // BinaryWriter writes the string with a length prefix, followed by the uint 1,
                // width, height, format as uint and stride, then the pixels.
                writer.Write("BitmapFrame");
                writer.Write((uint)1);
                writer.Write(frame.Width);
                writer.Write(frame.Height);
                writer.Write((uint)frame.Format);
                writer.Write(frame.Stride);
                // Only Stride × Height bytes go out, e.g. stride 1920 and height 1080 give
                // 2,073,600 bytes.
                writer.Write(frame.Data, 0, frame.Stride * frame.Height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Frames still queued or buffered are written even if no end-of-stream frame arrived.
            if (disposing)
                Flush();
            base.Dispose(disposing);
        }
    }
}
