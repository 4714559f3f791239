using System;

namespace VideoLib.Utils
{
    /// <summary>
    /// A frame rate counter that simply exponentially averages the frames-per-second
    /// of a stream. This is a useful tool for debugging and feedback purposes, never
    /// use a FrameRateCounter when precision is required.
    /// </summary>
    public class FrameRateCounter
    {
        protected int frameCounter = 0;
        public double FPS { get; protected set; }
        protected double averagingPeriod = 1;
        protected double averagingWeight = 0.5;
        protected DateTime lastTime = DateTime.Now;

        /// <summary>
        /// Constructs a FrameRateCounter with default options.
        /// </summary>
        public FrameRateCounter()
        {

        }

        /// <summary>
        /// Constructs a FrameRateCounter
        /// </summary>
        /// <param name="averagingPeriod">The interval, in seconds, at which to recompute the mean FPS.</param>
        /// <param name="averagingWeight">The weight to put on the current FPS value when averaging new FPS values. newFPS = WEIGHT*currentFPS + (1-WEIGHT)*prevFPS.</param>
        public FrameRateCounter(double averagingPeriod, double averagingWeight)
        {
            this.averagingPeriod = averagingPeriod;
            this.averagingWeight = averagingWeight;
        }

        /// <summary>
        /// Notifys the FrameRateCounter of a new frame, updating the FPS measurement if enough time has passed.
        /// </summary>
        public void NewFrame()
        {
            frameCounter++;

            if (DateTime.Now > lastTime.AddSeconds(averagingPeriod))
            {
                if (FPS == 0)
                {
                    // First average - recompute directly.
                    FPS = frameCounter / (DateTime.Now - lastTime).TotalSeconds;
                }
                else
                {
                    FPS = (averagingWeight * (frameCounter / (DateTime.Now - lastTime).TotalSeconds)) + (1 - averagingWeight) * FPS;
                }

                frameCounter = 0;
                lastTime = DateTime.Now;
            }
        }
    }
}
