using System.Collections.Generic;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// Work queue with a single worker that handles frame transport and pin status changes.
    /// </summary>
    public class StatusWorkQueue : WorkQueue
    {
        public override IEnumerable<Thread> StartWorkers()
        {
            StartWorker(0, "StatusWorker");
            return this.workers;
        }

        public override bool HandleNewFrameEvent(object sender, NewFrameEventArgs e)
        {
            return WorkQueue.HandleNewFrameEvent(sender, e, this.Topology, this.Ready);
        }

        public override bool HandlePinStatusChangedEvent(object sender, PinStatusChangedEventArgs e)
        {
            return WorkQueue.HandlePinStatusChangedEvent(sender, e, this.Topology, this.Ready);
        }
    }
}
