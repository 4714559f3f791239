/*
 * Frame reference counting: RefInc adds one holder and RefDec releases one.
 */
namespace VideoLib.Frames
{
    public interface IRefCountedFrame
    {
        void RefInc();

        void RefDec();
    }
}
