/*
 * Display surface drawing one frame with a caption, plus a Disposed event.
 */
namespace VideoLib.Sinks
{
    using VideoLib.Frames;

    public interface IVideoControl
    {
        void Draw(Frame frame, string caption);

        event System.EventHandler Disposed;
    }
}
