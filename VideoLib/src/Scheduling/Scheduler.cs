/*
 * Base scheduler that owns a Topology of nodes and pins, starts worker threads that run the
 * subclass's RunWorker loop, and shuts everything down. The expected order is Setup, then
 * StartWorkers, then either Join to wait for the topology to finish or Stop to end it early. Both
 * shutdown paths stop and dispose every node. When Profiling was on at Setup, they also print a
 * console table and write a CSV file. Status is the shared flag that workers poll: once it leaves
 * Running their loops end, which is what lets the shutdown joins return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.Windows.Forms;
using System.IO;

namespace VideoLib.Scheduling
{
    public abstract class Scheduler
    {
        /// <summary>
        /// Body of each worker thread. It receives the boxed int worker ID passed to Thread.Start
        /// and has to return once Status is no longer Running, otherwise Stop and Join block on
        /// Thread.Join forever.
        /// </summary>
        protected abstract void RunWorker(Object data);

        public SchedulerStatus Status { get; protected set; }
        protected Topology Topology { get; set; }
        /// <summary>
        /// Every thread started by StartWorker; Stop and Join wait on all of them.
        /// </summary>
        protected List<Thread> workers = new List<Thread>();

        /// <summary>
        /// Created only in Setup and only when Profiling is true, so it stays null otherwise and
        /// both profiling outputs return at once.
        /// </summary>
        public IProfiler Profiler { get; protected set; }

        /// <summary>
        /// Read in Setup, so it has to be set before Setup to get a profiler; set later, it only
        /// triggers the output calls, which then find Profiler null.
        /// </summary>
        public bool Profiling { get; set; }

        public Scheduler(Topology topology)
        {
            Status = SchedulerStatus.Offline;
            this.Topology = topology;
            Profiling = false;
        }

        protected virtual Thread StartWorker(int workerID){
            Thread t = new Thread(new ParameterizedThreadStart(this.RunWorker));
            // Each thread is named WorkerN and gets N as its RunWorker argument, so subclasses can
            // use N, for example as a core number.
            t.Name = String.Format("Worker{0}", workerID);
            t.Start(workerID);
            this.workers.Add(t);
            return t;
        }

        public virtual void StartWorkers(int numWorkers){
            // IDs run from 0 to numWorkers-1; with 0 or fewer, no thread is started.
            for (int i = 0; i < numWorkers; i++){
                StartWorker(i);
            }
        }

        /// <summary>
        /// Analyze the topology and set it up to be ready for running.
        /// 
        /// Throws exception if the topology is inconsistent, e.g. unconnected pins.
        /// </summary>
        public virtual void Setup(){

            if (Profiling){
                Profiler = new BasicProfiler();
            }

            // Throws on an inconsistent topology; the base code has not touched Status at this
            // point, so it stays Offline.
            Topology.CheckConnections();

        }


        /// <summary>
        /// Re-evaluates the upstream nodes whenever an input pin's status changes (e.g. a full buffer frees),
        /// on a pool thread, since the pin's own node may hold its lock here.
        /// </summary>
        protected void UpdateUpstreamOnPinStatusChanged()
        {
            foreach (var edge in Topology.IncomingEdges)
            {
                var upstream = edge.Value;
                edge.Key.StatusChanged += (sender, e) =>
                {
                    foreach (var outPin in upstream)
                        ThreadPool.QueueUserWorkItem(_ => outPin.Node.UpdateStatus());
                };
            }
        }

        /// <summary>
        /// Ends a run early. It can be entered from a worker thread, through the node-stopped
        /// handler in the deque scheduler, as well as from outside.
        /// </summary>
        public virtual void Stop(){
            // If the Topology is finished, workers have already been deactivated and
            // nodes deactivated / deallocated / etc. Checked and set under the lock, so of two
            // threads stopping at once only one goes on.
            lock (workers){
                if (Status == SchedulerStatus.Stopping || Status == SchedulerStatus.Stopped)
                    return;

                // Workers poll Status, so changing it here is what ends their loops and lets the joins
                // below return.
                Status = SchedulerStatus.Stopping;
            }

            // Join all threads except the current one.
            foreach (Thread t in workers){
                // When Stop runs on a worker thread, joining that same thread would never return,
                // so the current thread is skipped.
                if (!t.Equals(Thread.CurrentThread)){
                    t.Join();
                }
            }

            // Deactivate all nodes
            foreach (INode n in Topology.Nodes){
                // Nodes are stopped and disposed only after the other workers have exited, so none
                // of those workers is still running a node while it is torn down.
                n.Stop();
                n.Dispose();
            }

            // Drain the buffers of all input pins
            foreach (InputPin p in Topology.IncomingEdges.Keys){
                // Frames still queued on inputs are dropped.
                p.ClearBuffer();
            }

            // Runs after the buffer drain, because that loop walks Topology.IncomingEdges.
            Topology.Clear();

            Status = SchedulerStatus.Stopped;

            // Profiling output
            if (Profiling){
                PrintProfilingData();
                LogProfilingData();
            }
        }

        /// <summary>
        /// Waits on Topology.Join and then does the shutdown itself, unless Stop has already run.
        /// Unlike Stop, it joins every worker including the current one, so it must not be called
        /// from a worker thread. It also keeps the buffers and the topology.
        /// </summary>
        public void Join(){

            Topology.Join();

            // If the Topology is finished, workers have already been deactivated and
            // nodes deactivated / deallocated / etc.
            lock (workers){
                if (Status == SchedulerStatus.Stopping || Status == SchedulerStatus.Stopped)
                    return;

                // Deactivate all workers
                Status = SchedulerStatus.Stopping;
            }
            foreach (Thread t in workers){
                t.Join();
            }

            // Deactivate all nodes
            foreach (INode n in Topology.Nodes){
                n.Stop();
                n.Dispose();
            }

            Status = SchedulerStatus.Stopped;

            // Profiling output
            if (Profiling){
                PrintProfilingData();
                LogProfilingData();
            }
        }


        /// <summary>
        /// Prints the current profiling data to the console.
        /// </summary>
        protected void PrintProfilingData()
        {
            if (Profiler == null)
                return;
            
            // Both output methods call this before reading results.
            Profiler.PrepareResults();

            IEnumerable<object> targets = Profiler.GetProfilingTargets();

            // A lazy query: every Count, Max or Sum below calls GetResult again for each target.
            var results = from x in targets select Profiler.GetResult(x);

            // Targets with no recorded intervals are left out of the fps figures, since 1/average
            // needs at least one interval.
            var nonZeroResults =
                from x in results
                where x.Intervals.Count() > 0
                select x;

            var maxCount = nonZeroResults.Count() <= 0 ? 0 : nonZeroResults.Max(x => x.Intervals.Count());
            // The lowest per-target fps, which belongs to the target with the largest mean
            // interval; the fps column stars the row that matches it.
            var maxFPS = nonZeroResults.Count() <= 0 ? 0 : nonZeroResults.Min(x => 1.0/x.Intervals.Average());
            var maxRTMean = results.Count() <= 0 ? 0 : results.Max(x => x.RunTimeMean);
            var maxRTStDev = results.Count() <= 0 ? 0 : results.Max(x => x.RunTimeStDev);
            // Total intervals divided by total interval time across targets. For example, 10
            // intervals summing 0.5 s plus 5 intervals summing 0.5 s give 15 / 1.0 = 15 fps.
            var avgFPS = nonZeroResults.Count() <= 0 ? 0 : nonZeroResults.Sum(x => x.Intervals.Count()) / nonZeroResults.Sum(x => x.Intervals.Sum());

            StringBuilder log = new StringBuilder();
            log.Append(Environment.NewLine);

            // Rows are sorted by the target's string form.
            foreach (var p in targets.OrderBy(x => x.ToString()))
            {
                ProfilingData result = Profiler.GetResult(p);
                var fps = result.Intervals.Count() > 0 ? 1.0 / result.Intervals.Average() : 0;
                // Runtimes are converted from seconds to ms. Each column is followed by a star
                // when the row holds that column's marker value: the largest run count, the
                // largest mean runtime, the largest deviation, or the lowest fps.
                log.AppendFormat("{0,-35}: {1,4:D}x{2} | {3,6:F2}{4} ± {5,6:F2} ms{6} | {7,5:F2} fps{8}\n", 
                    p.ToString(), 
                    result.Intervals.Count(), 
                    result.Intervals.Count() == maxCount ? "*" : " ",
                    result.RunTimeMean * 1000.0,
                    result.RunTimeMean == maxRTMean ? "*" : " ",
                    result.RunTimeStDev * 1000.0,
                    result.RunTimeStDev == maxRTStDev ? "*" : " ",
                    fps,
                    fps == maxFPS ? "*" : " ");
            }

            log.AppendLine("-------------------------------------------------------------------------------");
            log.AppendFormat("                                                                    {0,6:F2} fps\n", avgFPS);

            Console.WriteLine(log.ToString());
        }

        protected void LogProfilingData()
        {

            if (Profiler == null)
                return;

            // The file name carries the local time to the second, so two runs in the same second
            // write to the same file, and the StreamWriter overwrites it.
            String path = Path.Combine("profiling", "profile-log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv");
            // A relative path, so the folder is made under the current working directory.
            if (!Directory.Exists("profiling"))
            {
                Directory.CreateDirectory("profiling");
            }

            using (StreamWriter log = new StreamWriter(path))
            {

                // CSV header
                log.WriteLine("Node,Runs,AvgRunTime,StDevRunTime,AvgFPS");

                Profiler.PrepareResults();

                IEnumerable<object> targets = Profiler.GetProfilingTargets();


                foreach (var p in targets.OrderBy(x => x.ToString()))
                {
                    ProfilingData result = Profiler.GetResult(p);
                    var fps = result.Intervals.Count() > 0 ? 1.0 / result.Intervals.Average() : 0;
                    // The name is quoted so that commas in it don't split the column.
                    log.WriteLine("\"{0}\",{1},{2:F3},{3:F3},{4:F3}",
                        p.ToString(),
                        result.Intervals.Count(),
                        result.RunTimeMean * 1000.0,
                        result.RunTimeStDev * 1000.0,
                        fps);
                }
            }
        }
    }

}
