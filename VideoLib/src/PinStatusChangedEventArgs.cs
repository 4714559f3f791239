/*
 * Carries a pin's previous and new status for status-change events, and the debugger shows it as
 * "Old => New".
 */
using System;

namespace VideoLib
{
    [System.Diagnostics.DebuggerDisplay("{OldStatus} => {NewStatus}")]
    public class PinStatusChangedEventArgs : EventArgs
    {
        public PinStatus OldStatus { get; protected set; }
        public PinStatus NewStatus { get; protected set; }

        public PinStatusChangedEventArgs(PinStatus oldStatus, PinStatus newStatus)
        {
            this.OldStatus = oldStatus;
            this.NewStatus = newStatus;
        }
    }
}
