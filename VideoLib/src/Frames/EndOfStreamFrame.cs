/*
 * A frame that marks the end of a stream and carries no data beyond its sequence number.
 */
namespace VideoLib.Frames {
    /// <summary>
    /// Extends the frame class to mark the end of a stream.
    /// </summary>
    public class EndOfStreamFrame : Frame {

        /// <param name="newFrame"></param>
        public override void copyTo(ref Frame newFrame) {
            // An existing EndOfStreamFrame target is reused; null or any other frame type is
            // replaced by a new one.
            if (newFrame == null || !(newFrame is EndOfStreamFrame)) {
                newFrame = new EndOfStreamFrame();
            }
            newFrame.SequenceNumber = this.SequenceNumber;
        }
    }

}
