/*
 * Runs scheduler work items on worker threads that take them from the shared Ready queue. The
 * static helpers turn node-init, new-frame, node-ready and pin-status events into work items. Each
 * helper enqueues under the queue's lock and pulses one waiting worker. Subclasses decide which
 * events they handle by overriding the virtual handlers, which return false in the base class, and
 * usually forward to these helpers with their own Topology and Ready queue.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoLib.Frames;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// A WorkQueue is a possibility to opperate the Scheduler in multiple threads. Each item to
    /// be done (processing/transport/sync) is piled up in the ready queue of the WorkQueue and
    /// taken from there by the Workers.
    /// </summary>
    public abstract class WorkQueue
    {
        public abstract IEnumerable<Thread> StartWorkers();
        
        public Scheduler Scheduler { get; set; }
        public Topology Topology { get; set; }

        /// <summary>
        /// Ready serves as both the queue and its monitor: every enqueue and dequeue locks it, and
        /// Monitor.Pulse wakes a worker blocked in RunWorker.
        /// </summary>
        protected readonly Queue<WorkItem> Ready = new Queue<WorkItem>();
        protected List<Thread> workers = new List<Thread>();

        /// <summary>
        /// The workerID becomes the thread's start argument, and the base RunWorker ignores it.
        /// </summary>
        protected Thread StartWorker(int workerID, string name)
        {
            Thread newWorker = new Thread(this.RunWorker) { Name = name };
            newWorker.Start(workerID);
            this.workers.Add(newWorker);
            return newWorker;
        }

        protected virtual void RunWorker(object data)
        {
            long idleTime = 0;

            // Scheduler must be set before the workers start, because this loop reads its Status
            // on every pass.
            while (Scheduler.Status == SchedulerStatus.Running)
            {
                WorkItem workItem = null;

                lock (this.Ready)
                {
                    // The 100 ms timeout lets a waiting worker notice that the scheduler left
                    // Running even when no pulse arrives.
                    while (this.Ready.Count == 0 && Scheduler.Status == SchedulerStatus.Running)
                    {
                        // If we're profiling, track how long the worker is idle.
                        if (Scheduler.Profiling)
                        {
                            // The timestamp is subtracted before the wait and added after it, so
                            // idleTime grows by the ticks spent waiting.
                            idleTime -= Stopwatch.GetTimestamp();
                        }

                        // Wait until an item gets in Ready or the scheduler is stopped.
                        Monitor.Wait(this.Ready, 100);

                        // Profiling.
                        if (Scheduler.Profiling)
                        {
                            idleTime += Stopwatch.GetTimestamp();
                        }
                    }

                    // Did we receive the quit signal while waiting?
                    if (Ready.Count == 0 || Scheduler.Status != SchedulerStatus.Running)
                        continue;

                    // Get queue item from Ready
                    workItem = this.Ready.Dequeue();
                }

                // Do work
                workItem.Run();
            }
        }

        #region Event Listeners

        /// <summary>
        /// A false return means the event was not handled here.
        /// </summary>
        public virtual bool HandleNodeInitEvent(INode node)
        {
            // Return true if the event has been handled, false otherwise.
            return false;
        }

        public virtual bool HandleNewFrameEvent(object sender, NewFrameEventArgs e)
        {
            return false;
        }

        public virtual bool HandleNodeReadyEvent(INode node)
        {
            return false;
        }

        public virtual bool HandlePinStatusChangedEvent(object sender, PinStatusChangedEventArgs e)
        {
            return false;
        }

        #endregion

        #region Static helper event listeners

        /// <summary>
        /// Init and UpdateStatus run in one item, so the node's status is computed only after Init
        /// has finished.
        /// </summary>
        public static bool HandleNodeInitEvent(INode node, Queue<WorkItem> readyQueue)
        {
            lock (readyQueue)
            {
                readyQueue.Enqueue(new ActionWorkItem(() =>
                {
                    node.Init();
                    node.UpdateStatus();                    
                }));
                Monitor.Pulse(readyQueue);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the pin is not a key of OutgoingEdges, leaving the event unhandled.
        /// </summary>
        public static bool HandleNewFrameEvent(object sender, NewFrameEventArgs eventArgs, Topology topology, Queue<WorkItem> readyQueue)
        {
            OutputPin outPin = (OutputPin)sender;

            // Make sure such a node exists in the topology.
            if (!topology.OutgoingEdges.Keys.Contains(outPin))
                return false;

            var refcountFrame = eventArgs.Frame as IRefCountedFrame;

            // Insert a "Transport" work item for each adjacent node.
            foreach (InputPin inPin in topology.OutgoingEdges[outPin])
            {
                lock (readyQueue)
                {
                    // The count is raised once for each downstream pin, so a frame sent to three
                    // input pins is raised by three.
                    if (refcountFrame != null)
                        refcountFrame.RefInc();

                    readyQueue.Enqueue(new TransportWorkItem(outPin, inPin, eventArgs));
                    Monitor.Pulse(readyQueue);
                }
            }

            return true;
        }

        public static bool HandleNodeReadyEvent(INode node, IProfiler profiler, Queue<WorkItem> readyQueue)
        {
            lock (readyQueue)
            {
                // The profiler rides along on the item so processing can be measured.
                readyQueue.Enqueue(new ProcessingWorkItem(node) { Profiler = profiler });
                Monitor.Pulse(readyQueue);
            }

            return true;
        }

        /// <summary>
        /// A status change on an input pin is sent to each upstream output pin, while one on an
        /// output pin makes its node re-evaluate its status. Any other sender returns false.
        /// </summary>
        public static bool HandlePinStatusChangedEvent(object sender, PinStatusChangedEventArgs eventArgs, Topology topology, Queue<WorkItem> readyQueue)
        {
            if (sender is InputPin)
            {
                foreach (var outPin in topology.IncomingEdges[(InputPin)sender])
                {
                    lock (readyQueue)
                    {
                        readyQueue.Enqueue(new ActionWorkItem(() =>
                        {
                            // The foreach variable is a fresh one on each iteration, so each item
                            // calls its own output pin.
                            outPin.DownStreamStatusChangedListener(sender, eventArgs);
                        }));
                        Monitor.Pulse(readyQueue);
                    }
                }
                return true;
            }
            else if (sender is OutputPin)
            {
                OutputPin outputPin = (OutputPin)sender;
                lock (readyQueue)
                {
                    readyQueue.Enqueue(new ActionWorkItem(() =>
                    {
                        outputPin.Node.UpdateStatus();
                    }));
                    Monitor.Pulse(readyQueue);
                }
                return true;
            }

            return false;
        }

        #endregion
    }
}
