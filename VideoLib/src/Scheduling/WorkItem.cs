/*
 * Units of work a scheduler can run through the common Run method: processing one node, delivering
 * one frame from an output pin to one input pin, or calling a delegate.
 */
using System;
using VideoLib.Frames;
using System.Threading;

namespace VideoLib.Scheduling
{
    public abstract class WorkItem
    {
        public abstract void Run();
    }

    public class ProcessingWorkItem : WorkItem
    {
        public INode Node { get; protected set; }

        public IProfiler Profiler { get; set; }

        public ProcessingWorkItem(INode node)
        {
            Node = node;
        }

        public override void Run()
        {
            // Locking the node means two processing items for the same node never run at once; the
            // profiler marks cover the pre, main and post steps together.
            lock (Node)
            {
                if (Profiler != null)
                {
                    Profiler.MarkStarting(Node);
                }
                Node.PreProcess();
                Node.Process();
                Node.PostProcess();
                if (Profiler != null)
                {
                    Profiler.MarkEnding(Node);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Processing: {0}", Node);
        }
    }

    public class TransportWorkItem : WorkItem
    {

        public OutputPin Source { get; protected set; }
        public InputPin Destination { get; protected set; }
        public NewFrameEventArgs EventArgs { get; protected set; }

        public TransportWorkItem(OutputPin source, InputPin destination, NewFrameEventArgs eventArgs)
        {
            this.Source = source;
            this.Destination = destination;
            this.EventArgs = eventArgs;
        }

        public override void Run()
        {
            // Hands the stored frame event to the destination pin as if the source pin had raised
            // it.
            Destination.NewFrameListener(Source, EventArgs);
        }

        public override string ToString()
        {
            // Shows the frame's type name and the destination pin.
            return string.Format("Transport: {0} => {1}", EventArgs.Frame.GetType().Name, Destination);
        }
    }

    public class ActionWorkItem : WorkItem
    {
        public Action Action { get; protected set; }

        public ActionWorkItem(Action action)
        {
            Action = action;
        }

        public override void Run()
        {
            Action();
        }
    }
}
