namespace VideoLib
{
    /// <summary>
    /// Marks nodes that must run on the single CUDA worker.
    /// </summary>
    public interface ICudaNode : INode
    {
    }
}
