/*
 * Display surface for a left and right frame pair with a caption, plus a Disposed event.
 */
namespace VideoLib.Sinks
{
    using VideoLib.Frames;

    public interface IStereoVideoControl
    {
        void Draw(BitmapFrame bitmapFrameL, BitmapFrame bitmapFrameR, string caption);

        event System.EventHandler Disposed;
    }
}
