/*
 * Event data for one node status transition, holding the status before and after it. The debugger
 * shows it as "old => new", and SimpleQueueScheduler's listener uses both values to decide what to
 * do.
 */
using System;

namespace VideoLib
{
    [System.Diagnostics.DebuggerDisplay("{OldStatus} => {NewStatus}")]
    public class NodeStatusChangedEventArgs : EventArgs
    {
        public NodeStatus OldStatus { get; protected set; }
        public NodeStatus NewStatus { get; protected set; }

        public NodeStatusChangedEventArgs(NodeStatus oldStatus, NodeStatus newStatus)
        {
            this.OldStatus = oldStatus;
            this.NewStatus = newStatus;
        }
    }
}
