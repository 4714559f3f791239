using VideoLib.Frames;
using VideoLib.Filters;

namespace VideoLib.Scheduling
{
    // enum Helpers definitions

    /// <summary>
    /// Identifies the current status of the scheduler.
    /// </summary>
    public enum SchedulerStatus
    {
        /// <summary>
        /// This instance is offline, i.e. new nodes can be added to the topology.
        /// </summary>
        Offline,
        /// <summary>
        /// The scheduler is starting, i.e. it is initializing the nodes/topology.
        /// </summary>
        Starting,
        /// <summary>
        /// The scheduler is running, i.e. it processes nodes/frames.
        /// </summary>
        Running,
        /// <summary>
        /// The scheduler finished as the last node gave the signal that it finished processing. No more
        /// processing takes place.
        /// </summary>
        Finished,
    }
}
