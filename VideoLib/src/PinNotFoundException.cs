/*
 * Signals a missing pin in a processing graph; each constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace VideoLib
{
    [Serializable]
    public class PinNotFoundException : Exception
    {
        public PinNotFoundException()
        {
        }

        public PinNotFoundException(string message) : base(message)
        {
        }

        public PinNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor, which the formatter calls to rebuild the exception.
        /// </summary>
        protected PinNotFoundException(
         SerializationInfo info,
         StreamingContext context) : base(info, context)
        {
        }
    }
}
