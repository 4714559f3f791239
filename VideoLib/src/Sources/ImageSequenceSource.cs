using System;

using System.Drawing;
using VideoLib.Frames;

namespace VideoLib.Sources
{
    /// <summary>
    /// Video source that plays back a sequence of images from disk.
    /// </summary>
    public class ImageSequenceSource : Node
    {
        /// <summary>
        /// A format string for the image files to play, e.g. video_{0:0000}.bmp.
        /// </summary>
        public string Filenames { get; protected set; }

        /// <summary>
        /// The sequence number of the next image to play.
        /// </summary>
        public int SequenceNumber { get; protected set; }

        /// <summary>
        /// The number of frames per second to play back.
        /// </summary>
        public float FPS { get; set; }

        /// <summary>
        /// Number of first image to look for.
        /// </summary>
        public int FirstNumber { get; set; }

        /// <summary>
        /// Number of last image to look for (-1 if unlimited).
        /// </summary>
        public int LastNumber { get; set; }

        /// <summary>
        /// If true, loop the video.
        /// </summary>
        public bool Loop { get; set; }

        public override string Name
        {
            get { return string.Format("{0}({1})", base.Name, System.IO.Path.GetFileName(string.Format(this.Filenames, 1234))); }
        }

        /// <summary>
        /// Number of images to skip before considering that the image sequence
        /// is ended.
        /// </summary>
        public int MaxGap { get; set; }

        public ImageSequenceSource(string filenames)
        {
            this.Filenames = filenames;
            this.FirstNumber = 0;
            this.LastNumber = -1;

            this.MaxGap = 0;

            this.FPS = 25;

            this.Loop = false;

            this.AddOutputPin("out");
        }

        DateTime lastFrameTime = DateTime.Now;

        public override void Init()
        {
            this.SequenceNumber = FirstNumber;
        }

        int lastFrameNumber;
        public override void Process()
        {
            do
            {
                // Check whether we reached the termination point.
                if (this.LastNumber != -1 &&
                    this.SequenceNumber > this.LastNumber)
                {
                    if (this.Loop)
                    {
                        // Reset the counter and continue in the loop.
                        this.SequenceNumber = FirstNumber;
                    }
                    else
                    {
                        // Push EOS frame and set status to done.
                        this.PushFrame("out", new EndOfStreamFrame() { SequenceNumber = SequenceNumber });
                        this.Status = NodeStatus.Finished;

                        return; // so that Status is not overwritten back to Running
                    }
                }

                string filename = string.Format(this.Filenames, this.SequenceNumber);

                if (System.IO.File.Exists(filename))
                {
                    // Load image and apply pixel format.
                    Bitmap bitmap;
                    lock (locker) // Required, due to weird bug in Bitmap constructor.
                    {
                        // Read through a managed stream: GDI+ ignores MONO_IOMAP for backslash paths.
                        bitmap = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(filename)));
                    }

                    BitmapFrame frame = new BitmapFrame(bitmap) { SequenceNumber = SequenceNumber };
                    bitmap.Dispose();
                    this.PushFrame("out", frame);

                    this.lastFrameNumber = this.SequenceNumber;
                    this.SequenceNumber++;

                    // Throttle FPS for realistic video playback
                    System.Threading.Thread.Sleep((int)Math.Max(0, 1000 / FPS - (DateTime.Now.Ticks - this.lastFrameTime.Ticks) / 10000.0));
                    this.lastFrameTime = DateTime.Now;

                    // Resume outside of loop
                    break;
                }
                else
                {
                    // Try the next image number.
                    SequenceNumber++;

                    // If we did not find an image for MAXGAP + 1 numbers we have to assume
                    // the sequence is over.
                    if (SequenceNumber > lastFrameNumber + MaxGap + 1)
                    {
                        // Check whether we reached the termination point.
                        if (this.Loop)
                        {
                            // Reset the counter and continue in the loop.
                            this.SequenceNumber = FirstNumber;
                        }
                        else
                        {
                            // Push EOS frame and set status to done.
                            this.PushFrame("out", new EndOfStreamFrame() { SequenceNumber = SequenceNumber });
                            this.Status = NodeStatus.Finished;

                            return; // so that Status is not overwritten back to Running
                        }
                    }
                }
            }
            // Stop when we found an image or when the loop is over.
            while (SequenceNumber <= lastFrameNumber + MaxGap + 1);
        }

        private static Object locker = new Object(); // Static is sufficient.
    }
}
