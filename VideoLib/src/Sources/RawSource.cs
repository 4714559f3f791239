/*
 * Source node that replays frames stored one per file in a raw binary layout. Filenames is a
 * composite format string whose {0} receives the sequence number; each Process call pushes at most
 * one frame, then sleeps to hold about FPS frames per second. Missing files are skipped, up to
 * MaxGap in a row after the last loaded frame; going past that gap or past LastNumber either
 * restarts at FirstNumber when Loop is set or pushes an EndOfStreamFrame and sets status Finished.
 * Init resets the sequence to FirstNumber.
 */
namespace VideoLib.Sources
{
    using System.IO;

    using VideoLib.Frames;

    public class RawSource : Node
    {
        private int lastFrameNumber;

        private long lastFrameTime;

        public string Filenames { get; protected set; }

        public int SequenceNumber { get; protected set; }

        public float FPS { get; set; }

        public int FirstNumber { get; set; }

        public int LastNumber { get; set; }

        public bool Loop { get; set; }

        public override string Name
        {
            get
            {
                // Formats Filenames with the sample number 1234 only to get a display file name,
                // e.g. "clip_{0:D5}.raw" gives "clip_01234.raw".
                return string.Format("{0}({1})", base.Name, System.IO.Path.GetFileName(string.Format(this.Filenames, 1234)));
            }
        }

        public int MaxGap { get; set; }

        /// <summary>
        /// Starts at construction and lastFrameTime starts at 0, so the first frame's wait is
        /// measured from when the node was created.
        /// </summary>
        private System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

        public RawSource(string filenames)
        {
            this.Filenames = filenames;
            this.FirstNumber = 0;
            // -1 means no upper bound, leaving the gap rule as the only end condition.
            this.LastNumber = -1;
            // With 0, the first missing file after the last loaded one ends the stream.
            this.MaxGap = 0;
            this.FPS = 25;
            this.Loop = false;
            this.AddOutputPin("out");
        }

        public override void Init()
        {
            this.SequenceNumber = this.FirstNumber;
        }

        public override void Process()
        {
            do
            {
                // skip to the next wanted frame
                if (this.LastNumber != -1 && this.SequenceNumber > this.LastNumber)
                {
                    // With Loop set, loading continues from FirstNumber within this same call;
                    // otherwise the end marker carries the first number past the range, e.g.
                    // LastNumber 99 gives 100.
                    if (this.Loop)
                        this.SequenceNumber = this.FirstNumber;
                    else
                    {
                        this.PushFrame("out", new EndOfStreamFrame() { SequenceNumber = this.SequenceNumber });
                        this.Status = NodeStatus.Finished;
                        return;
                    }
                }

                // try to load
                var filename = string.Format(this.Filenames, this.SequenceNumber);
                // A missing file is not an error; it only counts toward the gap checked below.
                if (File.Exists(filename))
                {
                    var frame = LoadFrameFromFile(filename);
                    frame.SequenceNumber = this.SequenceNumber;
                    this.PushFrame("out", frame);

                    lastFrameNumber = this.SequenceNumber;
                    this.SequenceNumber++;

                    // framerate limiting
                    var timeToSleep = 1000 / this.FPS - (stopwatch.ElapsedMilliseconds - lastFrameTime);
                    // Sleeps for the rest of the frame period, which includes loading and pushing
                    // time: at FPS 25 the period is 40 ms, so if 15 ms have passed since the last
                    // frame it sleeps 25 ms, and a negative remainder becomes 0.
                    System.Threading.Thread.Sleep(System.Math.Max(0, (int)timeToSleep));
                    // Taken after the sleep, so the next period is measured from here.
                    lastFrameTime = stopwatch.ElapsedMilliseconds;

                    return;
                }

                // file could not be loaded, check if we are done
                this.SequenceNumber++;
                // Tolerates exactly MaxGap missing files, e.g. last loaded 10 and MaxGap 2: files
                // 11 and 12 missing are skipped, and a missing 13 pushes the number to 14, past 10
                // + 2 + 1. Before any frame loads, lastFrameNumber is 0, so the limit is measured
                // from 0 rather than from FirstNumber.
                if (this.SequenceNumber > lastFrameNumber + this.MaxGap + 1)
                {
                    if (this.Loop)
                        this.SequenceNumber = this.FirstNumber;
                    else
                    {
                        this.PushFrame("out", new EndOfStreamFrame() { SequenceNumber = this.SequenceNumber });
                        this.Status = NodeStatus.Finished;
                        return;
                    }
                }
            } while (this.SequenceNumber <= lastFrameNumber + this.MaxGap + 1);
        }

        /// <summary>
        /// Reads, little-endian via BinaryReader, a length-prefixed type string that must be
        /// "BitmapFrame", a UInt32 version that must be 1, then Int32 width, Int32 height, UInt32
        /// pixel format and Int32 stride, then stride times height pixel bytes; any mismatch throws
        /// NotSupportedException.
        /// </summary>
        public static BitmapFrame LoadFrameFromFile(string filename)
        {
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(file))
                {
                    // check if we support that format
                    var frameType = reader.ReadString();
                    if (frameType != "BitmapFrame")
                        throw new System.NotSupportedException(string.Format("Frame type \"{0}\" not supported.", frameType));
                    var rawFormatVersion = reader.ReadUInt32();
                    if (rawFormatVersion != 1)
                        throw new System.NotSupportedException(string.Format("Raw format version \"{0}\" not supported.", rawFormatVersion));

                    // read the metainfo
                    var width = reader.ReadInt32();
                    var height = reader.ReadInt32();
                    var pixFormat = (PixelFormat)reader.ReadUInt32();
                    var stride = reader.ReadInt32();

                    // read the frame
                    var frame = new BitmapFrame(width, stride, height, pixFormat);
                    // Only one Read call is made, so any shortfall throws, e.g. stride 1920 and
                    // height 1080 need 2,073,600 bytes.
                    var read = reader.Read(frame.Data, 0, stride * height);
                    if (read != stride * height)
                        throw new System.NotSupportedException(string.Format("File too short (need {0} bytes, read {1}).", stride * height, read));

                    return frame;
                }
			}
        }
    }
}
