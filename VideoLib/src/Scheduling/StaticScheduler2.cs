/*
 * Scheduler that pins every node to one worker thread and lets each worker run only the nodes
 * queued for it. StartWorkers assigns affinities round-robin with CUDA nodes on worker 0, builds
 * one ready queue and semaphore per worker and starts the threads; NodeStatusChangedListener puts
 * a node that turns Ready on its owner's queue and releases that worker's semaphore. Each worker
 * then runs the queued node it ran least recently. After a delay a daemon thread reassigns
 * affinities from profiler timings. NodeAffinity is locked when the listener reads it and when
 * ChangeAffinity or the daemon writes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    public class StaticScheduler2 : Scheduler
    {
        #region Private Members

        /// <summary>
        /// Maps each node to the index of the worker that runs it; it is read when a node becomes
        /// Ready, so a change only affects later enqueues.
        /// </summary>
        private Dictionary<Node, int> NodeAffinity = new Dictionary<Node, int>();
        /// <summary>
        /// One set per worker; a set holds a node at most once, so a node that turns Ready again
        /// before it runs is queued only once.
        /// </summary>
        private HashSet<Node>[] ReadyQueues;
        /// <summary>
        /// Released once per Ready event, so the count can exceed the queue size; a wake-up that
        /// finds the queue empty just loops.
        /// </summary>
        private Semaphore[] ReadyQueueSemaphores;
        /// <summary>
        /// Thread that runs the delayed reassignment; Stop interrupts it.
        /// </summary>
        private Thread Daemon;

        #endregion

        #region Construction / Destruction / Reinitialization

        public StaticScheduler2(Topology topology)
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

                // Attach handlers
                foreach (KeyValuePair<OutputPin, List<InputPin>> outgoingEdge in Topology.OutgoingEdges)
                {
                    OutputPin outputPin = outgoingEdge.Key;
                    // Every output pin that has edges forwards its frames through
                    // NewFrameEventListener to the connected input pins.
                    outputPin.NewFrame += this.NewFrameEventListener;
                }
                foreach (INode node in this.Topology.Nodes)
                {
                    // Status events feed the ready queues, so they must be attached before
                    // StartWorkers calls UpdateStatus.
                    node.StatusChanged += this.NodeStatusChangedListener;
                }
                UpdateUpstreamOnPinStatusChanged();

                foreach (INode node in Topology.Nodes)
                {
                    // Nodes are initialised only after all handlers are attached, so events raised
                    // during Init already reach this scheduler.
                    node.Init();
                }

                // Workers loop only while Status is Running, so Setup must complete before
                // StartWorkers.
                Status = SchedulerStatus.Running;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void RunWorker(object data)
        {
        }

        #endregion

        #region Methods

        public override void StartWorkers(int NumWorkers)
        {
            // Initialize
            int worker = NumWorkers - 1;
            // Non-CUDA nodes are dealt out counting down from the last worker and wrapping; with 3
            // workers they get 2, 1, 0, 2, ... while every CUDA node goes to worker 0.
            foreach (Node node in Topology.Nodes)
            {
                if (node is ICudaNode)
                {
                    NodeAffinity[node] = 0;
                }
                else
                {
                    NodeAffinity[node] = worker;
                    worker = worker == 0 ? NumWorkers - 1 : worker - 1;
                }
            }

            // Queues and semaphores must exist before UpdateStatus below, since a node reporting
            // Ready is enqueued at once by the listener.
            ReadyQueues = new HashSet<Node>[NumWorkers];
            ReadyQueueSemaphores = new Semaphore[NumWorkers];
            for (int i = 0; i < NumWorkers; i++)
            {
                ReadyQueues[i] = new HashSet<Node>();
                // Starts at zero so a worker blocks until a Ready event; the large maximum leaves
                // room for many pending releases.
                ReadyQueueSemaphores[i] = new Semaphore(0, 99999);
            }

            // Detect start states and enqueue ready nodes
            foreach (INode node in Topology.Nodes)
            {
                // Any node that reports Ready here is queued before the workers start.
                node.UpdateStatus();
            }

            // Start threads
            for (int i = 1; i <= NumWorkers; i++)
            {
                // Threads are named Worker1 to WorkerN but receive the 0-based index of their
                // queue.
                Thread thread = new Thread(RunWorkerThread)
                {
                    Name = string.Format("Worker{0}", i)
                };
                thread.Start(i - 1);
                workers.Add(thread);
            }

            // Run Daemon
            Daemon = new Thread(AffinitySchedulingDaemon);
            // The daemon runs alongside the workers and changes affinities at most once, after its
            // delay.
            Daemon.Start();
        }

        public void ChangeAffinity(Node node, int Affinity)
        {
            // Rejects indexes at or past the worker count; the new value applies from the node's
            // next Ready event, and a node already queued stays on its old worker.
            if (Affinity >= this.workers.Count)
            {
                throw new InvalidOperationException("Invalid affinity for node " + node.ToString());
            }

            lock (NodeAffinity)
            {
                NodeAffinity[node] = Affinity;
            }
        }

        protected void RunWorkerThread(object data)
        {
            // Marks the work as tied to this OS thread until EndThreadAffinity when the loop ends.
            Thread.BeginThreadAffinity();

            int workerId = (int)data;

            HashSet<Node> ownReadyQueue = ReadyQueues[workerId];
            Node node;

            Dictionary<Node, long> lastExec = new Dictionary<Node, long>();

            while (Status == SchedulerStatus.Running)
            {
                try
                {
                    // The one-second timeout lets the loop recheck Status without Ready events; an
                    // interrupt from a stopped node throws here and ends the thread.
                    ReadyQueueSemaphores[workerId].WaitOne(1000);
                }
                catch
                {
                    return;
                }

                // Get first node with this affinity that was not run yet
                //   or with the lowest last execution timestamp
                lock (ownReadyQueue)
                {
                    // Status is checked again because it can change during the wait, so no node is
                    // started after shutdown began.
                    if (ownReadyQueue.Count != 0 && Status == SchedulerStatus.Running)
                    {
                        long best = long.MaxValue;
                        node = null;

                        foreach (Node candidate in ownReadyQueue)
                        {
                            // A node that never ran counts as the oldest.
                            long last = lastExec.ContainsKey(candidate) ? lastExec[candidate] : long.MinValue;
                            if (node == null)
                            {
                                node = candidate;
                                best = last;
                            }
                            else
                            {
                                // Strict comparison keeps the first of equal candidates; e.g.
                                // stamps 5, never run, 3 pick the never-run node because it counts
                                // as long.MinValue.
                                if (last < best)
                                {
                                    best = last;
                                    node = candidate;
                                }
                            }
                        }

                        // Removing the node lets it be queued again the next time it turns Ready.
                        ownReadyQueue.Remove(node);
                    }
                    else
                    {
                        node = null;
                    }
                }

                // Process node
                if (node != null)
                {
                    // The stamp is taken before running, so ordering uses when a node last
                    // started, not when it ended.
                    lastExec[node] = Stopwatch.GetTimestamp();
                    if (Profiler != null) Profiler.MarkStarting(node);
                    // The three processing steps run outside the queue lock, so the listener can
                    // enqueue other nodes meanwhile.
                    node.PreProcess();
                    node.Process();
                    node.PostProcess();
                    if (Profiler != null) Profiler.MarkEnding(node);
                }
            }
            Console.WriteLine(Thread.CurrentThread.Name + ": Stopped.");

            Thread.EndThreadAffinity();
        }

        #endregion

        #region Event Handlers

        private void NewFrameEventListener(object sender, NewFrameEventArgs e)
        {
            // Delivers the frame synchronously, on the thread that raised the event, to every
            // input pin wired to this output pin; Setup subscribes only pins that have an entry in
            // OutgoingEdges.
            var pin = (OutputPin)sender;
            foreach (InputPin ip in Topology.OutgoingEdges[pin])
            {
                ip.NewFrameListener(pin, e);
            }
        }

        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            var node = (Node)sender;

            // The node is added to its owner's queue before the semaphore is released, so the
            // woken worker finds it there.
            if (e.NewStatus == NodeStatus.Ready)
            {
                int worker;
                lock (NodeAffinity)
                {
                    worker = NodeAffinity[node];
                }
                var workerQueue = ReadyQueues[worker];
                lock (workerQueue)
                {
                    workerQueue.Add(node);
                }
                ReadyQueueSemaphores[worker].Release();
                return;
            }

            // Waiting, Ready-to-Running and Finished changes need no action from the scheduler.
            if (e.NewStatus == NodeStatus.Waiting)
            {
                return;
            }

            if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Running)
            {
                return;
            }

            if (e.NewStatus == NodeStatus.Finished)
            {
                return;
            }

            // A stopped node stops everything: workers are interrupted out of their waits and the
            // scheduler stops.
            if (e.NewStatus == NodeStatus.Stopped)
            {
                foreach (var worker in workers)
                {
                    worker.Interrupt();
                }
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                this.Stop();
                return;
            }
        }

        #endregion

        #region Stop

        public override void Stop()
        {
            // The interrupt wakes the daemon from its delay so it returns without reassigning.
            if (Daemon != null)
            {
                Daemon.Interrupt();
            }

            base.Stop();
        }

        #endregion

        #region Affinity Scheduling Daemon

        private void AffinitySchedulingDaemon()
        {
            try
            {
                // Waits seven seconds so the profiler has collected timings before they are used.
                Thread.Sleep(7000);
            }
            catch (Exception)
            {
                return;
            }

            if (Profiler == null) return;
            Profiler.PrepareResults();

            Dictionary<object, double> measurements = new Dictionary<object, double>();
            // CUDA nodes are left out of the measurements, so the solver never moves them off
            // worker 0.
            foreach (object objectToMeasure in Profiler.GetProfilingTargets())
            {
                if (!(objectToMeasure is ICudaNode))
                {
                    measurements[objectToMeasure] = Profiler.GetResult(objectToMeasure).RunTimeMean;
                }
            }

            int workerMax = ReadyQueues.Length - 1;
            AbstractPartitionSolver algorithm = new CompleteGreedyAlgorithmPartitionSolver();
            // The solver gets the highest worker index, the mean run time per node and an empty
            // set; its result maps nodes to worker indexes.
            Dictionary<object, int> newAffinity = algorithm.FindOptimalAffinity(workerMax, measurements, new HashSet<object> { });
            

            Console.WriteLine("Static Scheduler - Initial Affinity:");
            // Calculate initial budget
            for (int worker = 0; worker <= workerMax; worker++)
            {
                // Sums the mean run times of the nodes on this worker; means are printed times
                // 1000 under an ms label, so they are read as seconds, and unmeasured nodes add
                // nothing and show 0.
                double budget = 0;

                Console.Write("Worker " + worker.ToString() + ": ");
                foreach (KeyValuePair<Node, int> affinity in NodeAffinity)
                {
                    if (affinity.Value == worker)
                    {
                        if (measurements.ContainsKey(affinity.Key))
                        {
                            budget += measurements[affinity.Key];
                        }
                        Console.Write(string.Format("{0}({1,5:F2}ms) ", affinity.Key.ToString(), measurements.ContainsKey(affinity.Key) ? measurements[affinity.Key] * 1000 : 0));
                    }
                }
                Console.WriteLine(" Total: {0,5:F2}ms", budget * 1000);
            }

            lock (NodeAffinity)
            {
                foreach (var result in newAffinity)
                {
                    // With several workers each result moves up one index, e.g. a result of 0
                    // becomes worker 1.
                    NodeAffinity[(Node)result.Key] = workerMax > 0 ? result.Value + 1 : 0; // a single worker keeps every node
                }
            }

            // Prints the same per-worker breakdown again with the new affinities for comparison.
            Console.WriteLine("Static Scheduler - Modified Affinity:");
            for (int worker = 0; worker <= workerMax; worker++)
            {
                double budget = 0;

                Console.Write("Worker " + worker.ToString() + ": ");
                foreach (KeyValuePair<Node, int> affinity in NodeAffinity)
                {
                    if (affinity.Value == worker)
                    {
                        if (measurements.ContainsKey(affinity.Key))
                        {
                            budget += measurements[affinity.Key];
                        }
                        Console.Write(string.Format("{0}({1,5:F2}ms) ", affinity.Key.ToString(), measurements.ContainsKey(affinity.Key) ? measurements[affinity.Key] * 1000 : 0));
                    }
                }
                Console.WriteLine(" Total: {0,5:F2}ms", budget * 1000);
            }

        }

        #endregion
    }
}
