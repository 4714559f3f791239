/*
 * Sink node that shows paired left and right frames: each Process call takes one frame from inL
 * and inR, passes on end of stream, asserts width, height, type, layout and sequence number on the
 * pair, and draws both with a caption of frame number and measured rate. When the control raises
 * Disposed, the node clears its panel reference and sets its status to Stopped; Process then
 * returns before reading any input.
 */
namespace VideoLib.Sinks
{
    using System.Collections.Generic;

    using VideoLib.Frames;

    public class StereoVideoDisplay : Node
    {
        protected IStereoVideoControl StereoVideoPanel { get; set; }

        protected string Title { get; set; }

        /// <summary>
        /// Appends the title to the base name, e.g. title "Cam" yields base.Name followed by
        /// "(Cam)".
        /// </summary>
        public override string Name
        {
            get
            {
                return string.Format("{0}({1})", base.Name, this.Title);
            }
        }

        protected Utils.FrameRateCounter fps = new Utils.FrameRateCounter(0.5, 0.3);

        public StereoVideoDisplay(IStereoVideoControl targetControl, string title)
            : base()
        {
            this.StereoVideoPanel = targetControl;
            this.StereoVideoPanel.Disposed += ControlDisposed;
            this.Title = title;

            this.AddInputPins(new string[] { "inL", "inR", });
        }

        void ControlDisposed(object sender, System.EventArgs e)
        {
            StereoVideoPanel = null;
            // The panel is cleared before the status changes, so any later Process call sees null
            // and returns.
            this.Status = NodeStatus.Stopped;
        }

        public override void Process()
        {
            // Read once: the control's Disposed handler may clear the property on the UI thread meanwhile.
            var panel = this.StereoVideoPanel;
            if (panel == null)
                return;

            // Counts every Process call that reaches this point, including those that end up
            // passing on end of stream.
            this.fps.NewFrame();

            Dictionary<string, Frame> frameSet = GetInputFrames("inL", "inR");
            
            // if empty, stop
            if (PassOnEndOfStreamFrame(frameSet))
                return;

            Dictionary<string, BitmapFrame> bitmapSet = this.CastFramesTo<BitmapFrame>(frameSet);
            AssertFrameProperties(bitmapSet,
                    FrameProps.Width | FrameProps.Height | FrameProps.Type | FrameProps.Layout | FrameProps.SequenceNumber);

            // generate text
            string text = string.Format("Frame: {0}\nFPS: {1:0.0}", frameSet["inL"].SequenceNumber, this.fps.FPS);
            // A title, when present, takes the first caption line, e.g. "Cam\nFrame: 12\nFPS:
            // 24.8", with the rate shown to one decimal.
            if (!string.IsNullOrEmpty(this.Title))
                text = this.Title + "\n" + text;

            // display
            panel.Draw(bitmapSet["inL"], bitmapSet["inR"], text);
        }
    }
}
