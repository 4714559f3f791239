/*
 * Node lifecycle states plus the delegate used to announce moves between them.
 */
namespace VideoLib
{
    public enum NodeStatus
    {
        Unknown = 0,
        Waiting = 1,
        Ready = 2,
        Running = 3,
        Finished = 4,
        Stopped = 5,
    }

    public delegate void NodeStatusChangedHandler(object sender, NodeStatusChangedEventArgs e);
}
