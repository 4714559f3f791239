using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    public class CudaAwareScheduler : Scheduler
    {
        private readonly Queue<WorkItem> ReadyCPU = new Queue<WorkItem>();
        private readonly Queue<WorkItem> ReadyCUDA = new Queue<WorkItem>();
        private readonly Queue<WorkItem> ReadyStat = new Queue<WorkItem>();

        public CudaAwareScheduler(Topology topology)
            : base(topology)
        {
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
                    edge.Key.NewFrame += NewFrameListener;
                    edge.Key.StatusChanged += PinStatusChangedListener;
                }

                //   Each input pin notifies its upstream pins when its status changes.
                foreach (var edge in Topology.IncomingEdges)
                {
                    edge.Key.StatusChanged += PinStatusChangedListener;
                }

                //   Finally, each node needs to be able to signal when their status changes.
                foreach (var node in Topology.Nodes)
                {
                    node.StatusChanged += NodeStatusChangedListener;
                }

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

        public override void StartWorkers(int numWorkers)
        {
            // Start -1 being a CUDA worker, so reserve core 0 for it.

            for (int i = -2; i < numWorkers; i++)
                StartWorker(i);
        }

        protected override Thread StartWorker(int workerID)
        {
            string name = "Worker" + workerID;

            // -1 is reserved for a special CUDA worker.
            if (workerID == -1)
                name = "CudaWorker";

            if (workerID == -2)
                name = "StatWorker";

            Thread worker = new Thread(RunWorker);
            worker.Name = name;
            worker.Start(workerID);
            workers.Add(worker);
            return worker;
        }

        protected override void RunWorker(object data)
        {
            long idle = 0;

            Queue<WorkItem> Q=null;
            int workerID = (int)data;

            if(workerID == -1)
            {
                Q = ReadyCUDA;
                SchedulerHelper.PinCurrentThreadToCore(0);
            }
            else if(workerID == -2)
            {
                Q = ReadyStat;
                SchedulerHelper.PinCurrentThreadToCore(1);
            }
            else
            {
                Q = ReadyCPU;
                SchedulerHelper.PinCurrentThreadToCore(workerID);
            }

            while(Status == SchedulerStatus.Running)
            {
                WorkItem task=null;

                lock(Q)
                {
                    while(Q.Count == 0 && Status == SchedulerStatus.Running)
                    {
                        if(Profiling)
                            idle -= Stopwatch.GetTimestamp();

                        Monitor.Wait(Q, 100); // Add timeout to catch threads which aren't behaving properly.
  
                        if (Profiling)
                            idle += Stopwatch.GetTimestamp();
                    }

                    if (Q.Count == 0 || Status != SchedulerStatus.Running)
                        continue;

                    task = Q.Dequeue();
                }

                task.Run();
            }
            SchedulerHelper.UnpinCurrentThread();

            if (Profiling)
                Console.WriteLine("{0}: Stopped. Idle time: {1:F3} s", Thread.CurrentThread.Name, (double)idle / Stopwatch.Frequency);
            else
                Console.WriteLine("{0}: Stopped.", Thread.CurrentThread.Name);
        }

        private void NewFrameListener(object sender, NewFrameEventArgs e)
        {
            // Find downstream input pins:
            OutputPin upstream = (OutputPin)sender;
            foreach (var downstream in Topology.OutgoingEdges[upstream])
            {
                if (e.Frame is Frames.ICudaFrame)
                    ((ICudaFrame)e.Frame).RefInc();

                lock (ReadyStat)
                {
                    ReadyStat.Enqueue(new TransportWorkItem(upstream, downstream, e));
                    Monitor.Pulse(ReadyStat);
                }
            }
        }

        private void PinStatusChangedListener(object sender, PinStatusChangedEventArgs e)
        {
            if (sender is InputPin)
            {
                InputPin self = (InputPin)sender;
                Action notifyUpstream = null; // Used below for closure.

                // Unlike the new frame event handler, the handler here doesn't use the event arguments
                // directly - e is needed only to determine the Pin type.
                //
                // If the notification is from a downstream input pin, queue status updates for the upstream
                // output pins. 
                //
                // No work items are posted for "o" to "i" edges since nodes are transactional and will
                // call UpdateStatus() on their own pins after they finish PreProcess()ing.
                foreach (var outPin in Topology.IncomingEdges[self])
                    lock (ReadyStat)
                    {
                        if (notifyUpstream == null)
                            notifyUpstream = delegate
                            {
                                outPin.DownStreamStatusChangedListener(self, e);
                            };

                        ReadyStat.Enqueue(new ActionWorkItem(notifyUpstream));
                        Monitor.Pulse(ReadyStat);
                    }
            }
            
            else if (sender is OutputPin)
            {
                OutputPin outputPin = (OutputPin)sender;

                // If the notification is from an upstream output pin, queue a status update for
                // the pin's node.
                //
                // No work items are posted for "i" to "o" edges since nodes are transactional and
                // will call UpdateStatus themselves.
                lock (ReadyStat)
                {
                    ReadyStat.Enqueue(new ActionWorkItem(delegate
                    {
                        outputPin.Node.UpdateStatus();
                    }));
                    Monitor.Pulse(ReadyStat);
                }
            }
        }

        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            INode node = (INode)sender;

            if (e.NewStatus == NodeStatus.Ready)
            {
                ProcessingWorkItem job = new ProcessingWorkItem(node);

                job.Profiler = Profiler;

                if (node is ICudaNode)
                {
                    lock (ReadyCUDA)
                    {
                        ReadyCUDA.Enqueue(job);
                        Monitor.Pulse(ReadyCUDA);
                    }
                }
                else
                {
                    lock (ReadyCPU)
                    {
                        ReadyCPU.Enqueue(job);
                        Monitor.Pulse(ReadyCPU);
                    }
                }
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
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                Stop();
            }
            else
                throw new NotImplementedException(String.Format(
                    "Cannot handle state transition {0} => {1} of node {2}.",
                    e.OldStatus, e.NewStatus, node));
        }
    }
}
