/*
 * Sink node that draws each incoming frame on a video control, captioned with the title, sequence
 * number and measured frame rate. With rate limiting on, frames arriving within 1/25 s of the last
 * drawn one are counted but not drawn. Disposing the control clears the panel and marks the node
 * Stopped.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using VideoLib.Frames;
using VideoLib.Utils;

namespace VideoLib.Sinks
{
    public class VideoDisplay : Node
    {
        protected IVideoControl VideoPanel { get; set; }
        protected string Title { get; set; }

        public override string Name
        {
            get
            {
                return string.Format("{0}({1})", base.Name, Title);
            }
        }

        public bool LimitDisplayRate { get; set; }

        /// <summary>
        /// Stopwatch tick count before which frames are skipped; it starts at 0, so the first frame
        /// is always drawn.
        /// </summary>
        private long nextFrame;
        protected FrameRateCounter fps = new FrameRateCounter(0.5, 1.0);

        public VideoDisplay(IVideoControl targetControl, string title)
        {
            Title = title;
            LimitDisplayRate = true;
            VideoPanel = targetControl;
            VideoPanel.Disposed += this.ControlDisposed;
            AddInputPin("in");
        }

        private void ControlDisposed(object sender, EventArgs e)
        {
            VideoPanel = null;
            Status = NodeStatus.Stopped;
        }

        public override void Process()
        {
            // Read once: the panel's Disposed handler may clear the property on the UI thread meanwhile.
            var panel = VideoPanel;
            if (panel == null)
            {
                // Returns without taking the frame off the input pin.
                return;
            }

            Frame frame = GetInputPin("in").GetFrame();
            // Counted before the checks, so FPS covers every arriving frame, drawn or skipped.
            fps.NewFrame();
            if (frame is EndOfStreamFrame)
            {
                Status = NodeStatus.Finished;
                return;
            }

            if (!LimitDisplayRate || Stopwatch.GetTimestamp() >= nextFrame)
            {
                string viewTitle = string.Format("{0}\nFrame: {1}\nFPS: {2:0.0}", Title, frame.SequenceNumber, fps.FPS);

                panel.Draw(frame, viewTitle);
                if (LimitDisplayRate)
                {
                    // Frequency / 25 ticks is 40 ms, e.g. 400,000 ticks at 10 MHz.
                    nextFrame = Stopwatch.GetTimestamp() + (Stopwatch.Frequency / 25);
                }
            }

            // Drawn and skipped frames both release their reference here; the end-of-stream frame
            // returned earlier.
            var refCFrame = frame as IRefCountedFrame;
            if (refCFrame != null)
            {
                refCFrame.RefDec();
            }
        }
    }
}
