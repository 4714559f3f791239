// STAND-IN for the OpenNI 1.x .NET wrapper (OpenNI.net.dll), which no package registry serves and whose device (a Kinect)
// this machine lacks. It holds only the members VideoLib.OpenNI's KinectSource calls and simulates one Kinect: the context paces the
// generators at their modes' frame rates and gives each new frame a timestamp (µs) on one shared clock.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace OpenNI
{
    public class Context
    {
        internal readonly List<MapGenerator> generators = new List<MapGenerator>();
        Stopwatch clock;

        public void StartGeneratingAll()
        {
            clock = Stopwatch.StartNew();
        }

        /// <summary>
        /// Blocks until every generator has a new frame, then updates all of them.
        /// </summary>
        public void WaitAndUpdateAll()
        {
            long due = 0;
            foreach (MapGenerator generator in generators)
                due = System.Math.Max(due, generator.NextTimestamp);
            WaitAndUpdate(due);
        }

        /// <summary>
        /// Blocks until any generator has a new frame, then updates all of them.
        /// </summary>
        public void WaitAnyUpdateAll()
        {
            long due = long.MaxValue;
            foreach (MapGenerator generator in generators)
                due = System.Math.Min(due, generator.NextTimestamp);
            WaitAndUpdate(due);
        }

        void WaitAndUpdate(long due)
        {
            if (clock == null)
                throw new System.InvalidOperationException("StartGeneratingAll was not called.");
            long now = Now;
            if (due > now)
                Thread.Sleep((int)((due - now + 999) / 1000));
            now = System.Math.Max(Now, due);
            foreach (MapGenerator generator in generators)
                generator.Update(now);
        }

        long Now
        {
            get { return clock.ElapsedTicks * 1000000L / Stopwatch.Frequency; }
        }

        public void Release()
        {
            foreach (MapGenerator generator in generators)
                generator.Free();
            generators.Clear();
            clock = null;
        }
    }
}
