/*
 * A scheduler built from work queues. Every event (node init, node ready, new frame, pin status
 * change) is offered to the queues in the order given until one takes it, so specialised queues
 * (OpenGL, CUDA, transport) come first and a catch-all SharedWorkQueue last. The queues' threads are
 * the scheduler's workers.
 */
using System;
using System.Linq;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    public class ModularScheduler : Scheduler
    {
        private readonly WorkQueue[] queues;

        public ModularScheduler(Topology topology, params WorkQueue[] queues)
            : base(topology)
        {
            this.queues = queues;
            foreach (var queue in queues)
            {
                queue.Scheduler = this;
                queue.Topology = topology;
            }
        }

        public override void Setup()
        {
            base.Setup();
            Status = SchedulerStatus.Starting;

            foreach (var edge in Topology.OutgoingEdges)
            {
                edge.Key.NewFrame += NewFrameListener;
                edge.Key.StatusChanged += PinStatusChangedListener;
            }
            foreach (var edge in Topology.IncomingEdges)
                edge.Key.StatusChanged += PinStatusChangedListener;
            foreach (var node in Topology.Nodes)
                node.StatusChanged += NodeStatusChangedListener;

            // Init goes through the queues, so OpenGL nodes initialise on the thread that owns the context.
            foreach (INode node in Topology.Nodes)
                Dispatch(q => q.HandleNodeInitEvent(node), "init of " + node);

            Status = SchedulerStatus.Running;
        }

        public override void StartWorkers(int numWorkers)
        {
            foreach (var queue in queues)
                workers.AddRange(queue.StartWorkers());
        }

        protected override void RunWorker(object data)
        {
            throw new NotSupportedException("ModularScheduler's workers belong to its work queues.");
        }

        private void Dispatch(Func<WorkQueue, bool> handle, string what)
        {
            if (!queues.Any(handle))
                throw new InvalidOperationException("No work queue handles the " + what + ".");
        }

        private void NewFrameListener(object sender, NewFrameEventArgs e)
        {
            Dispatch(q => q.HandleNewFrameEvent(sender, e), "new frame of " + sender);
        }

        private void PinStatusChangedListener(object sender, PinStatusChangedEventArgs e)
        {
            Dispatch(q => q.HandlePinStatusChangedEvent(sender, e), "status change of " + sender);
        }

        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            INode node = (INode)sender;
            if (e.NewStatus == NodeStatus.Ready)
                Dispatch(q => q.HandleNodeReadyEvent(node), "ready node " + node);
            else if (e.NewStatus == NodeStatus.Stopped)
            {
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                this.Stop();
            }
        }
    }
}
