using System;
using System.Linq;
using VideoLib.Frames;
using System.Threading;

namespace VideoLib.Scheduling
{
    // This scheduler schedules nodes as soon as their pins are capable of holding a new frame.
    public class BaselineScheduler : Scheduler
    {

        /// <summary>
        /// This is the baseline scheduler - it spawns a new thread for each node,
        /// which will enter a Wait, hit a Ready, and run.
        /// </summary>
        /// <param name="topology"></param>
        public BaselineScheduler(Topology topology)
            : base(topology)
        {
            Status = SchedulerStatus.Offline;
        }

        public override void Setup()
        {
            base.Setup();

            try
            {
                Status = SchedulerStatus.Starting;

                // Register event handlers:
                //   Each output pin needs to be able to signal downstream pins of new data.
                foreach (var edge in Topology.OutgoingEdges)
                {
                    OutputPin outPin = edge.Key;
                    outPin.NewFrame += NewFrameEventListener;
                }

                //   Finally, each node needs to be able to signal when their status changes.
                foreach (var node in Topology.Nodes)
                {
                    node.StatusChanged += NodeStatusChangedListener;
                }
                UpdateUpstreamOnPinStatusChanged();

                // Initialize all nodes, and update to find their starting Status.
                foreach (var node in Topology.Nodes)
                {
                    node.Init();
                    node.UpdateStatus();
                }


                Status = SchedulerStatus.Running;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void RunWorker(object data)
        {
            throw new NotSupportedException();
        }

        public override void StartWorkers(int NumWorkers)
        {
            int i = 1;
            foreach (Node node in Topology.Nodes)
            {
                Thread worker = new Thread(RunWorkerThread);
                worker.Name = String.Format("Worker{0}", i++);
                worker.Start(node);
                workers.Add(worker);
            }
        }

        protected void RunWorkerThread(object data)
        {
            INode node = (INode)data;

            while (Status == SchedulerStatus.Running)
            {
                try
                {
                    // Exclusively enter this node before continuing. Prevents the 
                    // status change events from causing execution until complete.

                    lock (node)
                    {
                        // Wait until the node is ready or the scheduler stops running.
                        while (node.Status != NodeStatus.Ready && Status == SchedulerStatus.Running)
                            Monitor.Wait(node, 1000);

                        // Only process if the scheduler is still running.
                        if (Status == SchedulerStatus.Running)
                        {
                            if (Profiler != null) Profiler.MarkStarting(node);
                            node.PreProcess();
                            node.Process();
                            node.PostProcess();
                            if (Profiler != null) Profiler.MarkEnding(node);
                        }
                    }
                    Thread.Sleep(0);
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
            }

            Console.WriteLine("{0}: Stopped.", Thread.CurrentThread.Name);
        }

        private void NewFrameEventListener(object sender, NewFrameEventArgs e)
        {
            // Find downstream input pins:
            OutputPin upstream = (OutputPin)sender;
            foreach (var downstream in Topology.OutgoingEdges[upstream])
            {
                downstream.NewFrameListener(upstream, e);
            }

        }

        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            INode node = (INode)sender;

            if (e.NewStatus == NodeStatus.Ready)
            {
                Monitor.Pulse(node);
            }

            else if (e.NewStatus == NodeStatus.Waiting)
            {
                // no-op
                return;
            }
            else if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Running)
            {
                // no-op
                return;
            }
            else if (e.NewStatus == NodeStatus.Finished)
            {
                // no-op
                return;
            }
            else if (e.NewStatus == NodeStatus.Stopped)
            {
                foreach (var worker in workers)
                    worker.Interrupt();

                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                
                Stop();
            }
        }
    }
}
