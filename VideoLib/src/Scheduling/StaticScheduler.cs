using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoLib.Filters;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// Static scheduler: Runs nodes in a static number of worker threads. Each node is assigned to a fix worker with a fix affinity.
    /// Each worker sequentially and continuously processes all of its assigned nodes in no particular order.
    /// </summary>
    public class StaticScheduler : Scheduler
    {
        private Dictionary<Node, int> NodeAffinity;
        private ReaderWriterLockSlim NodeAffinityLock;

        private Utils.Deque<Node>[] ReadyQueues;
        private Semaphore[] ReadyQueueSemaphores;

        // Affinity scheduling daemon. This daemon will wake up every once in a while and perform an Optimal Service
        // Placement algorithm to find the optimal node-to-core affinities. Additionally, the daemon is also used
        // to collect the profiling results automatically and pipe them to the Optimal Service Placement algorithm.

        // Note that the node-to-worker affinities and the node-to-core affinities are different things. Each worker is thread
        // bound to a core. Each node is assigned to a worker. This leaves us with three distinct types of affinity. In your
        // code you have to use the entry from the NodeAffinity dictionary to find out the bound core of a CPU node, so beware
        // not to mix them up.
        private Thread Daemon;
        
        public StaticScheduler(Topology topology)
            : base(topology)
        {
            this.Status = SchedulerStatus.Offline;
            this.NodeAffinity = new Dictionary<Node, int>();
            this.NodeAffinityLock = new ReaderWriterLockSlim();
        }

        public override void Setup()
        {
            base.Setup();

            try
            {
                this.Status = SchedulerStatus.Starting;

                foreach (var edge in this.Topology.OutgoingEdges)
                {
                    OutputPin outPin = edge.Key;
                    outPin.NewFrame += new NewFrameEventHandler(NewFrameEventListener);
                }

                foreach (INode node in this.Topology.Nodes)
                {
                    node.StatusChanged += new NodeStatusChangedHandler(NodeStatusChangedListener);
                }
                UpdateUpstreamOnPinStatusChanged();

                // Init nodes here
                foreach (INode node in this.Topology.Nodes)
                {
                    node.Init();
                }

                this.Status = SchedulerStatus.Running;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void RunWorker(object data)
        {
            throw new NotImplementedException();
        }

        public override void StartWorkers(int NumWorkers)
        {
            Random random = new Random();
            
            // Assign each node an initial affinity

            foreach (Node node in this.Topology.Nodes)
            {
                if (node is ICudaNode)
                {
                    this.NodeAffinity[node] = 0; // GPU workers have always id 0
                }
                else
                {
                    this.NodeAffinity[node] = NumWorkers > 1 ? random.Next(1, NumWorkers) : 0; // CPU workers are id 1 to NumWorkers - 1
                }
            }

            this.ReadyQueues = new Utils.Deque<Node>[NumWorkers];
            this.ReadyQueueSemaphores = new Semaphore[NumWorkers];

            for (int i = 0; i < NumWorkers; i++)
            {
                this.ReadyQueues[i] = new Utils.Deque<Node>();
                this.ReadyQueueSemaphores[i] = new Semaphore(0, 99999);
            }

            foreach (INode node in this.Topology.Nodes)
            {
                node.UpdateStatus();
            }

            for (int i = 1; i <= NumWorkers; i++) // Lets start counting at 1, because of GPU workers
            {
                Thread newWorker = new Thread(this.RunWorkerThread) { Name = String.Format("Worker{0}", i) };
                newWorker.Start(i - 1);
                this.workers.Add(newWorker);
            }

            this.Daemon = new Thread(AffinitySchedulingDaemon);

            this.Daemon.Start();
        }

        public void ChangeAffinity(Node node, int Affinity)
        {
            if (Affinity >= workers.Count)
            {
                throw new InvalidOperationException("Invalid affinity for node " + node.ToString());
            }

            this.NodeAffinityLock.EnterWriteLock();
            this.NodeAffinity[node] = Affinity;
            this.NodeAffinityLock.ExitWriteLock();
        }

        protected void RunWorkerThread(object data)
        {
            int workerid = (int)data;
            long idleTime = 0;

            if (workerid != 0)
                SchedulerHelper.PinCurrentThreadToCore(workerid - 1);
            else
                SchedulerHelper.PinCurrentThreadToCore(0); // Worker zero is always the GPU worker

            Utils.Deque<Node> myReadyQueue = this.ReadyQueues[workerid];
            Semaphore mySemaphore = this.ReadyQueueSemaphores[workerid];

            while (this.Status == SchedulerStatus.Running)
            {
                try
                {
                    idleTime -= Stopwatch.GetTimestamp();
                    mySemaphore.WaitOne(1000);
                    idleTime += Stopwatch.GetTimestamp();
                }
                catch
                {
                    return;
                }

                Node node;

                lock (myReadyQueue)
                {
                    // Did we receive quit signal while waiting?
                    if (myReadyQueue.Count == 0 || this.Status != SchedulerStatus.Running)
                    {
                        node = null;
                    }
                    else
                    {
                        node = myReadyQueue.PopFront();
                    }
                }

                if (node != null)
                {
                    if (this.Profiler != null) this.Profiler.MarkStarting(node);
                    node.PreProcess();
                    node.Process();
                    node.PostProcess();
                    if (this.Profiler != null) this.Profiler.MarkEnding(node);
                }
            }
            Console.WriteLine(Thread.CurrentThread.Name + ": Stopped. Idletime: {0} s", idleTime / (double)Stopwatch.Frequency);

            SchedulerHelper.UnpinCurrentThread();
        }

        private void NewFrameEventListener(object sender, NewFrameEventArgs e)
        {
            OutputPin outPin = (OutputPin)sender;

            foreach (var inPin in this.Topology.OutgoingEdges[outPin])
            {
                inPin.NewFrameListener(outPin, e);
            }
        }

        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            Node node = (Node)sender;

            if (e.NewStatus == NodeStatus.Ready)
            {
                // Enqueue node for execution
                this.NodeAffinityLock.EnterReadLock();

                int Affinity = this.NodeAffinity[node];

                this.NodeAffinityLock.ExitReadLock();

                Utils.Deque<Node> readyQueue = this.ReadyQueues[Affinity];
                lock (readyQueue)
                {
                    readyQueue.PushBack(node);
                }

                this.ReadyQueueSemaphores[Affinity].Release();
            }
            else if (e.NewStatus == NodeStatus.Waiting)
            {
                // We can ignore this, as the pinstatuschanged event is pushed to the
                // topology which in turn find the nodes that are causing a status changed
                // and issues and UpdateStatus work item.
                return;
            }
            else if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Running)
            {
                return;
            }
            else if (e.NewStatus == NodeStatus.Finished)
            {
                // Let the Scheduler check if all nodes finished executing
                return;
            }
            else if (e.NewStatus == NodeStatus.Stopped)
            {
                // Kill threads
                foreach (Thread worker in this.workers)
                {
                    worker.Interrupt();
                }
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                Stop();
            }
        }

        public override void Stop()
        {
            if (this.Daemon != null)
            {
                this.Daemon.Interrupt();
            }
            base.Stop();
        }
        private void AffinitySchedulingDaemon()
        {
            // Wait 7 seconds to gather profiling data while scheduler is running

            try
            {
                Thread.Sleep(7000);
            }
            catch (Exception)
            {
                return;
            }

            // Prepare and get results; without profiling there is nothing to rebalance by

            if (this.Profiler == null) return;
            this.Profiler.PrepareResults();

            Dictionary<Object, double> InitialAffinity = new Dictionary<Object, double>();

            foreach (Object key in this.Profiler.GetProfilingTargets())
            {
                if (!(key is ICudaNode)) // Exclude GPU nodes
                {
                    InitialAffinity[key] = this.Profiler.GetResult(key).RunTimeMean;
                }
            }

            int numWorkers = this.ReadyQueues.Length - 1;

            AbstractPartitionSolver solver = new CompleteGreedyAlgorithmPartitionSolver();

            // hand work over to partition solver

            Console.WriteLine("Calculating optimal affinity...");

            Dictionary<Object, int> NewAffinity = solver.FindOptimalAffinity(numWorkers, InitialAffinity, new HashSet<object>());

            Console.WriteLine("Static Scheduler - Initial Affinity:");

            for (int i = 0; i < numWorkers + 1; i++)
            {
                double coreLoad = 0;
                Console.Write("Worker " + i.ToString() + ": ");
                foreach (KeyValuePair<Node, int> nodeAffinity in this.NodeAffinity)
                {
                    if (nodeAffinity.Value == i)
                    {
                        if (InitialAffinity.ContainsKey(nodeAffinity.Key))
                            coreLoad += InitialAffinity[nodeAffinity.Key];
                        Console.Write(String.Format("{0}({1,5:F2}ms) ", nodeAffinity.Key.ToString(),
                            InitialAffinity.ContainsKey(nodeAffinity.Key) ? InitialAffinity[nodeAffinity.Key] * 1e3 : 0));
                    }
                }
                Console.WriteLine(" Total: {0,5:F2}ms", coreLoad * 1e3);
            }

            // apply results to Scheduler's NodeAffinity

            this.NodeAffinityLock.EnterWriteLock();
            foreach (KeyValuePair<Object, int> nodeAffinityPair in NewAffinity)
            {
                this.NodeAffinity[(Node)nodeAffinityPair.Key] = numWorkers > 0 ? nodeAffinityPair.Value + 1 : 0; // a single worker keeps every node
            }
            this.NodeAffinityLock.ExitWriteLock();

            Console.WriteLine("Static Scheduler - Modified Affinity:");

            for (int i = 0; i < numWorkers + 1; i++)
            {
                double coreLoad = 0;
                Console.Write("Worker " + i.ToString() + ": ");
                foreach (KeyValuePair<Node, int> nodeAffinity in this.NodeAffinity)
                {
                    if (nodeAffinity.Value == i)
                    {
                        if (InitialAffinity.ContainsKey(nodeAffinity.Key))
                            coreLoad += InitialAffinity[nodeAffinity.Key];
                        Console.Write(String.Format("{0}({1,5:F2}ms) ", nodeAffinity.Key.ToString(),
                            InitialAffinity.ContainsKey(nodeAffinity.Key) ? InitialAffinity[nodeAffinity.Key] * 1e3 : 0));
                    }
                }
                Console.WriteLine(" Total: {0,5:F2}ms", coreLoad * 1e3);
            }
        }
    }
}
