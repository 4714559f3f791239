using System;
using VideoLib.Frames;

namespace VideoLib
{
    /// <summary>
    /// Output pin is the sending endpoint of a node. Frames pushed to it are passed on
    /// to all attached input pins.
    /// </summary>
    public class OutputPin : Pin
    {
        public override PinStatus Status
        {
            get { return this.Node.Topology.GetOutputPinStatus(this); }
            protected set { base.Status = value; }
        }

        public OutputPin(string name, INode node)
            : base(name, node)
        {
            this.Status = PinStatus.Ready;
        }

        /// <summary>
        /// Called by the node to push a new frame to all attached input pins.
        /// </summary>
        public void PushFrame(Frame frame)
        {
            OnNewFrame(frame);
        }

        public override void UpdateStatus()
        {
            this.Status = this.Status;
        }

        /// <summary>
        /// Returns this object as a string.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}({1})", base.ToString(), this.Status);
        }

        public void DownStreamStatusChangedListener(object sender, PinStatusChangedEventArgs e)
        {
            if (e.NewStatus == PinStatus.Blocked)
            {
                this.Status = PinStatus.Blocked;
            }
            else
            {
                this.UpdateStatus();
            }
        }
    }
}
