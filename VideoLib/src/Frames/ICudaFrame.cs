namespace VideoLib.Frames
{
    /// <summary>
    /// A reference-counted frame that lives on the GPU (CUDA).
    /// </summary>
    public interface ICudaFrame : IRefCountedFrame
    {
    }
}
