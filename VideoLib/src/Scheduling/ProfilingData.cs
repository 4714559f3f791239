/*
 * Turns one target's list of timestamps into per-call run times and start-to-start intervals in
 * seconds, along with the mean and standard deviation of the run times. The raw ticks can be
 * written to a text file, one number per line, and read back later. The file name without its
 * extension then becomes the Target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.IO;

namespace VideoLib.Scheduling
{
    public class ProfilingData
    {   // reads in the profiling data
        private IEnumerable<long> rawdata;

        public object Target { get; protected set; }
        public double RunTimeMean { get; protected set; }
        public double RunTimeStDev { get; protected set; }
        public IEnumerable<double> RunTimes { get; protected set; }
        public IEnumerable<double> Intervals { get; protected set; }

        public void WriteDataToDisk(string prefix)
        {
            // With prefix "log_" and target "Node1" this writes "log_Node1.txt", which
            // LoadDataFromDisk would read back as Target "log_Node1".
            StreamWriter writer = File.CreateText(prefix + Target.ToString() + ".txt");
            foreach (long next in rawdata)
            {
                writer.WriteLine(string.Format("{0}", next));
                 
            }
            writer.Close();
        }

        public void LoadDataFromDisk(string logfilename)
        {
            StreamReader reader = File.OpenText(logfilename);

            // Target becomes a string here, whatever type it had before.
            Target = Path.GetFileNameWithoutExtension(logfilename);
            LinkedList<long> times = new LinkedList<long>();

            while (!reader.EndOfStream)
            {
                times.AddLast(long.Parse(reader.ReadLine()));
            }

            reader.Close();
            ProcessProfilingResults(times);
        }

        /// <summary>
        /// Consumes the list by removing pairs from its front. With Stopwatch.Frequency 1000 and
        /// points 100, 130, 200, 250, the run times are 0.03 and 0.05 and the single interval is
        /// (200-100)/1000 = 0.1. An odd last point is dropped.
        /// </summary>
        public void ProcessProfilingResults(LinkedList<long> timepoints)
        {
            // Check if there's data to process.
            if (timepoints.Count < 2)
            {
                // With fewer than two points, RunTimes, rawdata and the mean are left unset.
                Intervals = new List<double>();
                return;
            }

            rawdata = new List<long>(timepoints);

            long previous = -1;

            LinkedList<double> runtimes = new LinkedList<double>();
            LinkedList<double> intervals = new LinkedList<double>();

            while (timepoints.Count >= 2)
            {
                long start = timepoints.First.Value;
                timepoints.RemoveFirst();

                long stop = timepoints.First.Value;
                timepoints.RemoveFirst();

                runtimes.AddLast((double)(stop - start) / Stopwatch.Frequency);

                if (previous >= 0)
                {
                    intervals.AddLast((double)(start - previous) / Stopwatch.Frequency);
                }

                previous = start;
            }

            RunTimeMean = runtimes.Average();
            // The squared deviations are divided by n, which gives the population standard
            // deviation.
            RunTimeStDev = Math.Sqrt(runtimes.Average(x => (x - RunTimeMean) * (x - RunTimeMean)));

            RunTimes = runtimes;
            Intervals = intervals;
        }

        public ProfilingData(object target, LinkedList<long> timepoints)
        {
            this.Target = target;
            ProcessProfilingResults(timepoints);
        }
        /// <summary>
        /// Target is replaced by the file name inside LoadDataFromDisk.
        /// </summary>
        public ProfilingData(string StoredLogFile)
        {
            Target = null;
            LoadDataFromDisk(StoredLogFile);

        }
    }
}
