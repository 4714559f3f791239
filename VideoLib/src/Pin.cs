/*
 * Base for a node's connection points. It holds the owning node and a name, raises StatusChanged
 * when the stored status actually changes, and raises NewFrame when a frame is announced.
 * Subclasses supply UpdateStatus and decide when to set Status or call OnNewFrame; other code only
 * subscribes to the events.
 */
using VideoLib.Frames;
using System.Diagnostics;

namespace VideoLib{
    [DebuggerDisplay("{ToString()} ({Status})")]
    public abstract class Pin {

        public abstract void UpdateStatus();

        private PinStatus status;

        public INode Node { get; protected set; }
        public string Name { get; protected set; }

        public virtual PinStatus Status
        {
            get { return status; }
            protected set
            {
                // Setting the current value again raises nothing, so re-assigning a status is a
                // cheap way to report only real changes.
                if (status != value)
                {
                   PinStatus oldStatus = this.status; 
                   this.status = value;
                   OnStatusChanged(oldStatus, status);
                }
            }
        }

        public bool Verbose { get; set; }

        public event PinStatusChangedHandler StatusChanged;
        public event NewFrameEventHandler NewFrame;


        /// <summary>
        /// Constructor, accepting name and node.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="node"></param>
        public Pin(string name, INode node) {
            this.Name = name;
            this.Node = node;
            Verbose = false;
        }

        /// <summary>
        /// Raise the StatusChanged event.
        /// </summary>
        /// <param name="oldStatus">the old pin status</param>
        /// <param name="newStatus">the new pin status</param>
        protected virtual void OnStatusChanged(PinStatus oldStatus, PinStatus newStatus)
        {
            // Handlers run synchronously on the thread that set the status.
            if (StatusChanged != null)
                StatusChanged(this, new PinStatusChangedEventArgs(oldStatus, newStatus));
        }

        /// <summary>
        /// Raise the NewFrame event.
        /// </summary>
        /// <param name="frame"></param>
        protected void OnNewFrame(Frame frame)
        {
            if (NewFrame != null)
                NewFrame(this, new NewFrameEventArgs(frame));
        }

        public override string ToString(){
            // Gives the node's string form, a dot, then the pin name.
            return this.Node + "." + this.Name;
        }

        public override int GetHashCode(){
            // Pins with the same node and name get the same hash.
            return this.Node.GetHashCode() ^ this.Name.GetHashCode();
        }
    }
}
