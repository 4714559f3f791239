/*
 * Collects raw Stopwatch timestamps for arbitrary target objects into one shared list, guarded by
 * a lock on that list. MarkStarting and MarkEnding append identical entries, so a start and an end
 * differ only by their order within one target's entries. PrepareResults groups the entries by
 * target in arrival order and builds a ProfilingData for each one, which pairs them as start/stop.
 * GetResult and GetProfilingTargets only read what the last PrepareResults built, and Reset clears
 * the timestamps but not the results.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

namespace VideoLib.Scheduling
{
    /// <summary>
    /// A tool that measures how much time is spent in the processing callbacks of
    /// each node in the graph.
    /// </summary>
    public class BasicProfiler : IProfiler
    {
        /// <summary>
        /// Entries for all targets, in call order.
        /// </summary>
        private LinkedList<KeyValuePair<object, long>> times =
            new LinkedList<KeyValuePair<object, long>>();

        /// <summary>
        /// Statistics per target, rebuilt from scratch on every PrepareResults call.
        /// </summary>
        private Dictionary<object, ProfilingData> results =
            new Dictionary<object, ProfilingData>();

        public void Reset()
        {
            lock (times) times.Clear();
        }

        public void MarkStarting(object target)
        {
            long now = Stopwatch.GetTimestamp();
            lock (times) times.AddLast(new KeyValuePair<object, long>(target, now));
        }
        public void MarkEnding(object target)
        {
            long now = Stopwatch.GetTimestamp();
            lock (times) times.AddLast(new KeyValuePair<object, long>(target, now));
        }

        public void PrepareResults()
        {
            // Convert time points into LinkedLists.

            Dictionary<object, LinkedList<long>> timePredata = new Dictionary<object, LinkedList<long>>();

            // The lock on times is taken before the lock on results.
            lock (this.times)
            {
                this.results.Clear();

                foreach (var time in times)
                {
                    if (!timePredata.ContainsKey(time.Key))
                    {
                        timePredata[time.Key] = new LinkedList<long>();
                    }

                    timePredata[time.Key].AddLast(time.Value);
                }

                lock (this.results)
                {

                    this.results.Clear();

                    foreach (var node_times in timePredata)
                    {
                        this.results[node_times.Key] = new ProfilingData(node_times.Key, node_times.Value);
                    }
                }
            }
        }

        public ProfilingData GetResult(object target)
        {
            // The dictionary indexer throws KeyNotFoundException for a target that was never
            // marked, or when PrepareResults has not run since marking.
            return this.results[target];
        }

        public IEnumerable<object> GetProfilingTargets()
        {
            return this.results.Keys;
        }
    }
}
