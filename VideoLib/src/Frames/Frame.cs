/*
 * Abstract frame with a sequence number that defaults to -1 when none is given. Clone hands a null
 * target to the subclass's copyTo, so the subclass has to create the copy.
 */
using System;
namespace VideoLib.Frames
{
    public abstract class Frame : ICloneable
    {

        public Int32 SequenceNumber { get; set; }

        public Frame() : this(-1) { }

        /// <param name="sequenceNumber"></param>
        public Frame(Int32 sequenceNumber) {

            this.SequenceNumber = sequenceNumber;
        }


        public virtual object Clone()
        {
            Frame retval = null;
            this.copyTo(ref retval);

            return retval;
        }

        public abstract void copyTo(ref Frame newFrame);
    }
}
