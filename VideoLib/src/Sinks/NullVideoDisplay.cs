/*
 * Acts as a display sink that takes each frame from its single "in" pin and drops it, marking the
 * node Finished once an end-of-stream frame arrives.
 */
using System;
using VideoLib.Frames;

namespace VideoLib.Sinks
{
    public class NullVideoDisplay : Node
    {
        private IVideoControl Target;
        protected string Title;

        public NullVideoDisplay(IVideoControl targetControl, string title)
        {
            this.Target = targetControl;
            Title = title;
            AddInputPin("in");
        }

        public override string Name
        {
            get
            {
                // Appends the title in parentheses, so a base name "X" with title "main" gives
                // "X(main)".
                return String.Format("{0}({1})", base.Name, Title);
            }
        }

        public override void Process()
        {
            var frame = GetInputPin("in").GetFrame();
            
            if (frame is EndOfStreamFrame)
            {
                Status = NodeStatus.Finished;
            }
        }
    }
}
