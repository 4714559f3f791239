/*
 * An input pin that queues incoming frames for its node in a FIFO buffer and reports Blocked once
 * the buffer reaches BufferSize. Its NewFrame event is wired to the owning node's listener in the
 * constructor. It raises that event once for each frame that reaches the front of the queue: when
 * the frame arrives in an empty buffer, or when a GetFrame leaves it waiting at the front. Status
 * is computed from the buffer on every read, and UpdateStatus pushes that value through the base
 * setter so StatusChanged fires only on real transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoLib.Frames;

namespace VideoLib{
    /// <summary>
    /// Represents an input pin of a node.
    /// </summary>
    public class InputPin : Pin {

        /// <summary>
        /// Set to 2 by the static constructor and read in each constructor, so a change affects
        /// only pins built afterwards.
        /// </summary>
        public static int DefaultBufferSize { get; set; }

        /// <summary>
        /// Locked around enqueue and dequeue.
        /// </summary>
        private Queue<Frame> buffer;


        /// <summary>
        /// The number of buffered frames at which the pin blocks; 0 means unlimited.
        /// </summary>
        public int BufferSize { get; set; }


        /// <summary>
        /// Whether there's more data in the buffer.
        /// </summary>
        public bool DataAvailable { get { return buffer.Count != 0; } }

        /// <summary>
        /// The status of the pin.
        /// </summary>
        public override PinStatus Status
        {
            get
            {
                if (BufferSize != 0 && buffer.Count >= BufferSize
                  && Node.Status != NodeStatus.Finished){
                    // For example, with BufferSize 2 and two queued frames the pin is Blocked. A
                    // pin whose node is Finished is always Ready, and a BufferSize of 0 never
                    // blocks.
                    return PinStatus.Blocked;
                }
                else{
                    return PinStatus.Ready;
                }
            }
            protected set
            {
                // The base setter compares against the last stored value, not against this
                // computed getter.
                base.Status = value;
            }
        }


        static InputPin(){
            DefaultBufferSize = 2;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="node"></param>
        public InputPin(string name, INode node) :
            base(name, node) {

            buffer = new Queue<Frame>();
            BufferSize = DefaultBufferSize;
            // Seeds the stored status that later UpdateStatus calls compare against.
            Status = PinStatus.Ready;

            NewFrame += new NewFrameEventHandler(node.NewFrameListener);
        }


        public Frame GetFrame() {
            Frame retval = null;
            bool announce;
            lock (buffer) {
                // Dequeue throws InvalidOperationException on an empty buffer, so callers have to
                // check DataAvailable first.
                retval = buffer.Dequeue();
                // Decided with the dequeue: a frame that arrives after it lands in an empty
                // buffer, and NewFrameListener announces it.
                announce = buffer.Count > 0;
            }

            // Update node status
            UpdateStatus();

            // Check if next frame is available, and call the listener
            // for the new frame if it is.
            lock (buffer){
                if (announce && buffer.Count > 0){   // ClearBuffer may have emptied it since

                    // Announces the new head frame: with F1 and F2 queued, taking F1 raises
                    // NewFrame for F2. The handlers run while the buffer is still locked.
                    OnNewFrame(buffer.Peek());
                }
            }
            
            return retval;
        }


        /// <summary>
        /// Listener for new frame events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NewFrameListener(Object sender, NewFrameEventArgs e) {

            bool announce;
            lock (buffer) {
                    buffer.Enqueue(e.Frame);
                    // Decided under the lock, so two concurrent transports can't both miss it.
                    announce = buffer.Count <= 1;
            }

            UpdateStatus();

            // Broadcast new event if the queue is too small
            if (announce){ // INVARIANT that buffer.Count > 0
                // Only a frame that lands in an empty buffer is announced. For example, F1
                // arriving in an empty buffer is announced, and F2 arriving behind it is not;
                // GetFrame announces F2 later.
                OnNewFrame(e.Frame);
            }

            // Else a frame is already available and this event has already been broadcast,
            // so we return.
        }

        /// <summary>
        /// Re-evaluate the status and raise the changed event if necessary.
        /// </summary>
        public override void UpdateStatus() {
            // Reads the computed status and writes it through the base setter, which raises
            // StatusChanged only if it differs from the last value written.
            Status = Status;
        }

        public override string ToString(){
            // Appends the buffered frame count in parentheses.
            return string.Format("{0}({1})", base.ToString(), buffer.Count);
        }

        /// <summary>
        /// Drops all frames without raising a status event.
        /// </summary>
        public void ClearBuffer() {

            // Drain and rundown the buffer -- simply clear the entire buffer!
            lock (buffer)
                buffer.Clear();

        }
    }
}
