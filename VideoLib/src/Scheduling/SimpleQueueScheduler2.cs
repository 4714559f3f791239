/*
 * Runs a topology with two queues and a set of worker threads. Worker 0 only moves frames: each
 * NewFrame event on an output pin enqueues one TransportWorkItem per connected input pin, and
 * worker 0 runs them in order. Every other worker runs ProcessingWorkItems, which
 * NodeStatusChangedListener enqueues whenever a node turns Ready; an item whose node is no longer
 * Ready only gets its status refreshed. Worker loops exit at once unless Status is Running, which
 * Setup sets after attaching the listeners and initialising the nodes. A node entering Stopped
 * stops the whole scheduler.
 */
namespace VideoLib.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using VideoLib.Frames;
    using System.Diagnostics;

    public class SimpleQueueScheduler2 : Scheduler
    {
        public SimpleQueueScheduler2(Topology topology) : base(topology)
        {
            ProcessingQueue = new Queue<ProcessingWorkItem>();
            TransportQueue = new Queue<TransportWorkItem>();

            // Stays Offline until Setup; worker loops run only while Status is Running.
            Status = SchedulerStatus.Offline;
            Verbose = false;
        }

        #region Private Properties

        private Queue<ProcessingWorkItem> ProcessingQueue { get; set; }

        private Queue<TransportWorkItem> TransportQueue { get; set; }

        #endregion

        #region Public Properties

        public bool Verbose { get; set; }

        #endregion

        #region Public Methods

        public override void Setup()
        {
            base.Setup();

            Status = SchedulerStatus.Starting;

            // set event handler for frame transport
            foreach (var edge in this.Topology.OutgoingEdges)
            {
                var outputPin = edge.Key;
                outputPin.NewFrame += NewFrameEventListener;
            }

            // listen for node status changes
            foreach (var node in this.Topology.Nodes)
            {
                // Listeners must be attached before the Init and UpdateStatus loop below;
                // otherwise a node turning Ready there would raise StatusChanged with nothing
                // enqueueing it.
                node.StatusChanged += NodeStatusChangedListener;
            }
            UpdateUpstreamOnPinStatusChanged();

            // initialize all nodes
            foreach (var node in this.Topology.Nodes)
            {
                node.Init();
                node.UpdateStatus();
            }

            // Running is set only after every node has been initialised and has updated its
            // status.
            Status = SchedulerStatus.Running;
        }

        /// <summary>
        /// data is the worker index: 0 selects the transport loop and any other value the
        /// processing loop. An exception ends only this worker, after being written to the console,
        /// because nothing in the catch changes Status.
        /// </summary>
        protected override void RunWorker(object data)
        {
            try
            {

                // first thread will transport frames, others will process nodes
                if ((int)data == 0)
                {
                    // While queue is not empty or some node is running
                    while (Status == SchedulerStatus.Running)
                    {
                        // Get the node
                        TransportWorkItem workItem = null;
                        
                        // Monitor.Wait releases the lock for at most 100 ms, so a change of Status
                        // away from Running is seen within about that time even with no work;
                        // continue leaves the lock and goes back to the Status check.
                        lock (TransportQueue)
                        {
                            // wait until queue is not empty
                            if (TransportQueue.Count == 0)
                                Monitor.Wait(TransportQueue, 100);

                            // if queue is still empty -> check the status again
                            if (TransportQueue.Count == 0)
                                continue;

                            // Move frame
                            workItem = TransportQueue.Dequeue();
                        }

                        // Runs outside the lock so NewFrameEventListener can keep enqueueing
                        // transports meanwhile.
                        workItem.Run();
                    }
                }
                else
                {
                    while (Status == SchedulerStatus.Running)
                    {
                        // Get the node
                        ProcessingWorkItem workItem = null;
                        lock (ProcessingQueue)
                        {
                            // wait until queue is not empty
                            if (ProcessingQueue.Count == 0)
                                Monitor.Wait(ProcessingQueue, 100);

                            // if queue is still empty -> check the status again
                            if (ProcessingQueue.Count == 0)
                                continue;

                            // Several processing workers may wait here at once; the lock hands
                            // each item to exactly one of them.
                            workItem = ProcessingQueue.Dequeue();
                        }

                        // Check if it is in status Ready, otherwise update its status
                        if (workItem.Node.Status == NodeStatus.Ready)
                        {
                            // then Process the node
                            workItem.Run();
                        }
                        else
                        {
                            // A stale item is dropped; if UpdateStatus turns the node Ready again,
                            // NodeStatusChangedListener enqueues a fresh item.
                            workItem.Node.UpdateStatus();
                        }
                    }
                }
                // Reached once Status leaves Running.
                if (Verbose)
                    Console.WriteLine("{0}: Stopped (Scheduler: {1}).", Thread.CurrentThread.Name, Status);
            }
            catch (Exception exception)
            {
                Console.WriteLine("{0}: {1}.", Thread.CurrentThread.Name, exception.ToString());
            }
        }

        /// <summary>
        /// Lists pending processing items under the queue lock so workers cannot dequeue while the
        /// list is built; transport items are not shown.
        /// </summary>
        public void PrintState()
        {
            Console.WriteLine("Scheduler (" + Status + "):");
            lock (ProcessingQueue)
            {
                Console.WriteLine("  Ready: " + string.Join(", ", ProcessingQueue.Select(workItem => workItem.ToString()).ToArray()));
            }
            Console.WriteLine();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One frame fans out to one TransportWorkItem per connected input pin, all sharing the
        /// same event args, e.g. an output pin wired to three inputs yields three items; each Pulse
        /// wakes the transport worker if it is waiting.
        /// </summary>
        void NewFrameEventListener(object sender, NewFrameEventArgs e)
        {
            OutputPin outputPin = (OutputPin)sender;

            // find target node
            foreach (var inputPin in this.Topology.OutgoingEdges[outputPin])
            {
                // create transport tasks
                lock (TransportQueue)
                {
                    TransportQueue.Enqueue(new TransportWorkItem(outputPin, inputPin, e));

                    Monitor.Pulse(TransportQueue);
                }
            }
        }

        /// <summary>
        /// Maps node transitions to scheduler actions: entering Ready enqueues a processing item,
        /// Waiting, Ready to Running and Finished are ignored, Stopped stops the scheduler, and any
        /// other transition throws NotImplementedException on the thread that raised the change,
        /// e.g. Waiting to Running, since only Ready to Running is accepted.
        /// </summary>
        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            if (Verbose)
                Console.WriteLine("{0}: {1} changed: {2} => {3}", Thread.CurrentThread.Name, sender, e.OldStatus, e.NewStatus);

            INode node = (INode)sender;
            if (e.NewStatus == NodeStatus.Ready) // readify
            {
                lock (ProcessingQueue)
                {
                    // Each transition into Ready adds a new item even if an earlier one for the
                    // node is still queued; the Ready check in RunWorker handles items that have
                    // gone stale.
                    ProcessingQueue.Enqueue(new ProcessingWorkItem(node));
                    Monitor.Pulse(ProcessingQueue);
                }
            }
            else if (e.NewStatus == NodeStatus.Waiting)
            {
                // do nothing
            }
            else if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Running)
            {
                // do nothing
            }
            else if (e.NewStatus == NodeStatus.Finished)
            {
                // do nothing
            }
            else if (e.NewStatus == NodeStatus.Stopped) // exception raised, Stop
            {
                System.Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                Stop();
            }
            else
            {
                throw new NotImplementedException(string.Format(
                    "Cannot handle state transition {0} => {1} of node {2}.", e.OldStatus, e.NewStatus, node));
            }
        }

        #endregion

    }
}
