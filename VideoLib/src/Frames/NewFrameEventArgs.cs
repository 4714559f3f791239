/*
 * Event data that carries the frame a new-frame event delivers, as given to the constructor.
 */
using System;

namespace VideoLib.Frames
{
    [System.Diagnostics.DebuggerDisplay("NewFrame({Frame})")]
    public class NewFrameEventArgs : EventArgs
    {
        public Frame Frame { get; protected set; }

        public NewFrameEventArgs(Frame frame)
        {
            this.Frame = frame;
        }
    }
}
