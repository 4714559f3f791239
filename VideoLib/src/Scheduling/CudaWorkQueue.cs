/*
 * Work queue for CUDA nodes: StartWorkers starts one worker named CudaWorker, and the init and
 * ready handlers accept only ICudaNode nodes, passing them to the base handlers with Ready; for
 * other nodes the && short-circuits and they return false.
 */
namespace VideoLib.Scheduling
{
    using System.Collections.Generic;
    using System.Threading;

    public class CudaWorkQueue : WorkQueue
    {
        public override IEnumerable<Thread> StartWorkers()
        {
            StartWorker(0, "CudaWorker");
            return workers;
        }
        
        public override bool HandleNodeInitEvent(INode node)
        {
            return node is ICudaNode && HandleNodeInitEvent(node, Ready);
        }

        public override bool HandleNodeReadyEvent(INode node)
        {
            return node is ICudaNode && HandleNodeReadyEvent(node, this.Scheduler.Profiler, Ready);
        }
    }
}
