/*
 * A scheduler whose workers share one deque of pending work items, filled by event handlers that
 * Setup attaches to every pin and node. New frames from an output become transport items. Pin
 * status changes become items that notify upstream outputs or re-evaluate the owning node, and a
 * node turning Ready becomes a processing item. Notification items go to the front and processing
 * items to the back, so frame movement and status propagation run ahead of queued node work. Every
 * access to the deque is under its own lock, which is also the monitor that idle workers wait on.
 */
using System;
using System.Linq;
using System.Threading;
using VideoLib.Frames;
using VideoLib.Utils;

namespace VideoLib.Scheduling
{
    public class SimpleDequeScheduler : Scheduler
    {

        /// <summary>
        /// Guarded by lock(Ready); every push pulses one waiting worker.
        /// </summary>
        Deque<WorkItem> Ready = new Deque<WorkItem>();

        /// <summary>
        /// Pending frame transports, guarded by lock(Ready) and drained under lock(Transports).
        /// </summary>
        System.Collections.Generic.Queue<WorkItem> Transports = new System.Collections.Generic.Queue<WorkItem>();
        
        public SimpleDequeScheduler(Topology topology) : base(topology) { }

        public override void Setup()
        {
            base.Setup();

            try
            {
                
                // Workers loop only while Status is Running, which is set only after all nodes are
                // initialised, so StartWorkers has to be called after Setup returns or the workers
                // exit immediately.
                Status = SchedulerStatus.Starting;

                // Hook the listeners of all output pins.
                foreach (var c in Topology.OutgoingEdges){
                    // Handlers are attached before any node is initialised, so status changes
                    // raised by Init and UpdateStatus below already queue work.
                    c.Key.NewFrame += new NewFrameEventHandler(NewFrameListener);
                    c.Key.StatusChanged += new PinStatusChangedHandler(StatusChangedListener);
                }

                // For state change detection.
                foreach (var c in Topology.IncomingEdges){
                    // Input pins are watched so that a change such as unblocking after a frame is
                    // taken can be passed to the upstream outputs.
                    c.Key.StatusChanged += new PinStatusChangedHandler(StatusChangedListener);
                }

                foreach (var n in Topology.Nodes){
                    n.StatusChanged += new NodeStatusChangedHandler(StatusChangedListener);
                }


                // Init all nodes
                foreach (INode n in Topology.Nodes){
                    n.Init();
                    // Makes each node announce its first state; a node that reports Ready gets its
                    // first processing item queued at this point.
                    n.UpdateStatus();
                }

                // Change status
                Status = SchedulerStatus.Running;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void RunWorker(Object data)
        {
            int coreId = (int)data;
            // The worker ID doubles as the core number, so worker N is pinned to core N.
            SchedulerHelper.PinCurrentThreadToCore(coreId);
           
            // Run work items while the scheduler is running.
            while (Status == SchedulerStatus.Running)
            {

                WorkItem item = null;
                lock (Ready)
                {
                    if (Ready.Count == 0){
                        // Prevents busy waiting.  Don't spend too much time here though, otherwise
                        // we could stall pending work from being executed by us.
                        Monitor.Wait(Ready,100);
                    }

                    // Checked again because Wait can end by timeout, or another worker may have
                    // taken the pulsed item. The continue leaves the lock and re-tests Status.
                    if (Ready.Count == 0){
                        continue;
                    }
                    item = Ready.PopFront();
                }
                
                // Runs outside the lock so other workers can take items meanwhile; events raised
                // during the run push more items from this thread.
                item.Run();
                
            }

            SchedulerHelper.UnpinCurrentThread();
            Console.WriteLine(Thread.CurrentThread.Name + ": Stopped.");
        }


        private void NewFrameListener(object sender, NewFrameEventArgs e)
        {
            
            // Only attached to output pins, so the cast holds.
            OutputPin p = (OutputPin)sender;
        
            // One transport item per connected input, so a frame fans out to every downstream
            // consumer.
            foreach (InputPin inPin in Topology.OutgoingEdges[p]){
                lock (Ready){
                    // Frames keep their order: transports wait in a FIFO that one worker at a time drains.
                    Transports.Enqueue(new TransportWorkItem(p, inPin, e));
                    Ready.PushFront(new ActionWorkItem(RunTransports));
                    Monitor.Pulse(Ready);
                }
            }
        }

        private void RunTransports()
        {
            lock (Transports){
                while (true){
                    WorkItem transport;
                    lock (Ready){
                        if (Transports.Count == 0)
                            return;
                        transport = Transports.Dequeue();
                    }
                    transport.Run();
                }
            }
        }

        private void StatusChangedListener(object sender, PinStatusChangedEventArgs e)
        {
            if (sender is InputPin){

                // Notify any connected outputs to try executing             
                foreach (OutputPin outPin in Topology.IncomingEdges[(InputPin)sender]){
                    lock (Ready){
                        // With C# 5, each foreach iteration has its own outPin, so each queued
                        // closure notifies its own output.
                        Ready.PushFront(new ActionWorkItem(() => outPin.DownStreamStatusChangedListener(sender, e)));
                        Monitor.Pulse(Ready);
                    }
                }
                return;
            }

            else if (sender is OutputPin){

                // Notify to update Node FSM
                OutputPin myPin = (OutputPin)sender;
                lock (Ready){
                    // An output pin's change can alter whether its node can run, so the node
                    // re-evaluates its status on a worker.
                    Ready.PushFront(new ActionWorkItem(() => myPin.Node.UpdateStatus()));
                    Monitor.Pulse(Ready);
                }
            }

        }


        private void StatusChangedListener(object sender, NodeStatusChangedEventArgs e)
        {
            INode node = (INode)sender;

            // All input pins are ready & there is space on all output pins,
            // add it to the ready task queue.
            if (e.NewStatus == NodeStatus.Ready)
            {
                lock (Ready){
                    // Processing goes to the back, behind pending notifications. Profiler is null
                    // when profiling is off.
                    Ready.PushBack(new ProcessingWorkItem(node){Profiler = this.Profiler});
                    Monitor.Pulse(Ready);
                }

            }

            // Some output pin has reached its buffer limit, so do nothing
            else if (e.NewStatus == NodeStatus.Waiting)
            {
                // Waiting, the Ready-to-Running change and Finished need no action from the
                // scheduler; any transition not matched in this chain throws.
                return;
            }

            // Just changed from Ready to running => do nothing
            else if (e.OldStatus == NodeStatus.Ready 
              && e.NewStatus == NodeStatus.Running)
            {
                return;
            }
            
            // Node finished => do nothing
            else if (e.NewStatus == NodeStatus.Finished)
            {
                return;
            }

            else if (e.NewStatus == NodeStatus.Stopped)
            {
                Console.Error.WriteLine("Node " + node.Name + " was stopped.");
                // Runs on whatever thread raised the node event, often a worker, which is why Stop
                // skips joining the current thread.
                this.Stop();
            }
            else
            {
                // The exception leaves through the event raise, into the work item or Setup call
                // that changed the node's status.
                throw new NotImplementedException("Cannot handle state transition "
                    + e.OldStatus + " => " + e.NewStatus + " of node " + node + ".");
            }


        }

    }
}
