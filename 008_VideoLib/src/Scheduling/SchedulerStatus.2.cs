namespace VideoLib.Scheduling
{
    public enum SchedulerStatus
    {
        Offline = 0,
        Starting = 1,
        Running = 2,
        Stopping = 3,
        Stopped = 4,
    }
}
