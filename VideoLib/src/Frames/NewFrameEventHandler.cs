/*
 * Handler signature for new-frame events, taking a sender and NewFrameEventArgs.
 */
namespace VideoLib.Frames
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs e);
}
