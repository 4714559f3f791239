/*
 * Pin readiness states and the delegate for pin-status change events.
 */
namespace VideoLib
{
    public enum PinStatus
    {
        Unknown = 0,
        Ready = 1,
        Blocked = 2,
    }

    public delegate void PinStatusChangedHandler(object sender, PinStatusChangedEventArgs e);
}
