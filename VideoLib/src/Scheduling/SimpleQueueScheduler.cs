/*
 * First-come-first-served scheduler. Setup wires each output pin's NewFrame event to the listeners
 * of its connected input pins and subscribes to every node's status changes. It then initialises
 * each node and switches from Starting to Running. Any node that reports Ready is put on a shared
 * queue, and RunWorker threads take nodes off it in order and run PreProcess, Process and
 * PostProcess. A node that stops also stops the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VideoLib.Scheduling
{
    public class SimpleQueueScheduler : Scheduler
    {
        public SimpleQueueScheduler(Topology topology)
            : base(topology)
        {
            this.Ready = new Queue<INode>();

            this.Status = SchedulerStatus.Offline;
        }

        /// <summary>
        /// Serves both as the FIFO of runnable nodes and as the monitor for Wait/Pulse. There is no
        /// duplicate check, so each transition to Ready adds one entry.
        /// </summary>
        private Queue<INode> Ready { get; set; }

        public override void Setup()
        {
            base.Setup();

            this.Status = SchedulerStatus.Starting;

            foreach (var edge in this.Topology.OutgoingEdges)
            {
                var outputPin = edge.Key;

                foreach (var inputPin in edge.Value)
                {
                    outputPin.NewFrame += inputPin.NewFrameListener;
                }
            }

            foreach (var node in this.Topology.Nodes)
            {
                // Listeners are attached before any Init or UpdateStatus call, so the Ready
                // transitions raised there already reach the queue.
                node.StatusChanged += NodeStatusChangedListener;
            }
            UpdateUpstreamOnPinStatusChanged();

            foreach (var node in this.Topology.Nodes)
            {
                node.Init();
                node.UpdateStatus();
            }

            // RunWorker loops only while the status is Running.
            this.Status = SchedulerStatus.Running;
        }

        protected override void RunWorker(object data)
        {
            while (this.Status == SchedulerStatus.Running)
            {
                INode readyNode = null;
                lock (this.Ready)
                {
                    // Check if there are ready nodes. Otherwise, wait.
                    if (this.Ready.Count == 0)
                    {
                        // The 100 ms timeout lets an idle worker recheck Status, so it notices
                        // Stop within about that time even when no node becomes ready.
                        Monitor.Wait(this.Ready, 100);
                    }

                    // Maybe we just got awoken to check whether we should end
                    // the scheduler loop.
                    if (this.Ready.Count == 0)
                    {
                        // continue leaves the lock block, which releases the queue, and goes back
                        // to the Status check.
                        continue;
                    }

                    readyNode = this.Ready.Dequeue();
                }

                readyNode.PreProcess();
                // Locking the node keeps two workers from running Process on the same node at
                // once, for example when it was queued twice. PreProcess and PostProcess run
                // outside this lock.
                lock (readyNode)
                {
                    readyNode.Process();
                }
                readyNode.PostProcess();
            }
            Console.WriteLine(Thread.CurrentThread.Name + ": Stopped.");
        }

        public void PrintState()
        {
            Console.WriteLine("Scheduler (" + this.Status + "):");
            lock (this.Ready)
            {
                // The queue is read under its lock so that a consistent snapshot is printed.
                Console.WriteLine("  Ready: " + string.Join(", ", this.Ready.Select(node => node.Name + " (" + node.Status + ")").ToArray()));
            }
            Console.WriteLine();

        }

        /// <summary>
        /// Runs on whichever thread raised the status change. Enqueueing and Pulse happen under the
        /// queue lock, so a worker waiting on it wakes up with the node available.
        /// </summary>
        private void NodeStatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            var node = (INode)sender;

            if (e.NewStatus == NodeStatus.Ready)
            {
                lock (this.Ready)
                {
                    this.Ready.Enqueue(node);
                    Monitor.Pulse(this.Ready);
                }
            }
            else if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Waiting)
            {
                // Usually happens when the producer fills the queue of the consumer.
                // The consumer will be re-enqueued as soon as the producer finishes.
            }
            else if (e.NewStatus == NodeStatus.Waiting)
            {
                // Example: A source got blocked, because we disable pool defragmentation.
            }
            else if (e.OldStatus == NodeStatus.Ready && e.NewStatus == NodeStatus.Running)
            {
                // As we are a FCFS scheduler, this transition will usually happen right away.
            }
            else if (e.NewStatus == NodeStatus.Finished)
            {
            }
            else if (e.NewStatus == NodeStatus.Stopped)
            {
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                this.Stop();
            }
            else
            {
                // Any unlisted transition throws, for example a move to Running from any status
                // other than Ready.
                throw new NotImplementedException(string.Format("Cannot handle state transition {0} => {1} of node {2}.", e.OldStatus, e.NewStatus, node));
            }
        }
    }
}
