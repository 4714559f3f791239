using VideoLib.Frames;
using VideoLib.Filters;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// Identifies the current status of the scheduler.
    /// </summary>
    public enum SchedulerStatus
    {
        /// <summary>
        /// This instance is offline, i.e. new nodes can be added to the topology.
        /// </summary>
        Offline = 0,
        /// <summary>
        /// The scheduler is starting, i.e. it is initializing the nodes/topology.
        /// </summary>
        Starting = 1,
        /// <summary>
        /// The scheduler is running, i.e. it processes nodes/frames.
        /// </summary>
        Running = 2,
        /// <summary>
        /// The scheduler finished as the last node gave the signal that it finished processing. No more
        /// processing takes place.
        /// </summary>
        Finished = 5,
        /// <summary>
        /// The scheduler is stopping its workers.
        /// </summary>
        Stopping = 3,
        /// <summary>
        /// The scheduler stopped its workers.
        /// </summary>
        Stopped = 4,
    }
}
