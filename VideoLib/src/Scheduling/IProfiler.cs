/*
 * Profiler contract keyed by arbitrary target objects: start and end marks, reset, result
 * preparation, per-target ProfilingData lookup and enumeration of targets.
 */
namespace VideoLib.Scheduling
{
    using System.Collections.Generic;

    public interface IProfiler
    {
        void Reset();

        void MarkStarting(object target);

        void MarkEnding(object target);

        void PrepareResults();

        ProfilingData GetResult(object target);

        IEnumerable<object> GetProfilingTargets();
    }
}
