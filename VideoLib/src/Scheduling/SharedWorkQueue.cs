using System.Collections.Generic;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// General work queue with a pool of CPU workers. It handles every event, so it takes whatever the
    /// queues before it in a <see cref="ModularScheduler"/> leave and has to come last.
    /// </summary>
    public class SharedWorkQueue : WorkQueue
    {
        private readonly int numWorkers;

        public SharedWorkQueue(int numWorkers)
        {
            this.numWorkers = numWorkers;
        }

        public override IEnumerable<Thread> StartWorkers()
        {
            for (int i = 0; i < numWorkers; i++)
                StartWorker(i, string.Format("SharedWorker{0}", i));
            return workers;
        }

        public override bool HandleNodeInitEvent(INode node)
        {
            return WorkQueue.HandleNodeInitEvent(node, Ready);
        }

        public override bool HandleNodeReadyEvent(INode node)
        {
            return WorkQueue.HandleNodeReadyEvent(node, Scheduler.Profiler, Ready);
        }

        public override bool HandleNewFrameEvent(object sender, NewFrameEventArgs e)
        {
            return WorkQueue.HandleNewFrameEvent(sender, e, Topology, Ready);
        }

        public override bool HandlePinStatusChangedEvent(object sender, PinStatusChangedEventArgs e)
        {
            return WorkQueue.HandlePinStatusChangedEvent(sender, e, Topology, Ready);
        }
    }
}
