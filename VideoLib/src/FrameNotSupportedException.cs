/*
 * Signals that a frame kind cannot be handled at some point in the graph; constructors forward to
 * Exception, one building its message from a frame.
 */
using System;
using System.Runtime.Serialization;

using VideoLib.Frames;

namespace VideoLib
{
    [Serializable]
    public class FrameNotSupportedException : Exception
    {
        public FrameNotSupportedException()
        {
        }

        public FrameNotSupportedException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message quotes frame.ToString(), so a null frame throws NullReferenceException
        /// instead of this exception.
        /// </summary>
        public FrameNotSupportedException(Frame frame) : base(string.Format("Frame of type \"{0}\" is not supported here.",
        frame.ToString()))
        {
        }

        public FrameNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FrameNotSupportedException(
         SerializationInfo info,
         StreamingContext context) : base(info, context)
        {
        }
    }
}
