using System;
using LibAvWrap;
using VideoLib.Frames;
using System.IO;
using System.Threading;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace VideoLib.LibAv {
    /// <summary>
    /// Play movies, using the libavcodec library
    /// </summary>
    public class LibAvSource : Node {
        bool ready;// true if decoder and codec properly configured and opened
        bool finished;// true if file decompression ended
        LibAvFormatContext formatContext;
        LibAvCodecContext codecContext;
        public string Filename{get; protected set;}
        private int videoStream = -1; //uninitialized value
        public int SequenceNumber{get; protected set;} // index of frame read so far
        public int SkipFirstFrames {get; set;}
        public float FPS {get; set;}
        public override string Name {
            get {
                return string.Format ("{0}({1})", base.Name, Path.GetFileName(Filename));
            }
        }

        public PixelFormat Format {get; set;}

        static LibAvSource () {
            LibAvUtils.RegisterAll ();
            LibAvUtils.UsePrintfLogger ();
        }

        public LibAvSource (string filename) {
            Filename = filename;

            SequenceNumber = 0; // earlier frames are not read
            SkipFirstFrames = 0;
            FPS = 10;
            Format = PixelFormat.Bgr24;

            AddOutputPin ("out");
        }

        DateTime lastFrame = DateTime.Now;

        public override void Init () {
            formatContext = new LibAvFormatContext (Filename);
            if (formatContext.IntPointer == IntPtr.Zero || formatContext.FindStreamInfo () < 0)
                throw new Exception ("Couldn't find stream info");

            // Find the first video stream
            videoStream = formatContext.FindFirstVideoStream ();
            if (videoStream == -1)
                throw new Exception ("couldn't find video stream");

            // Get a pointer to the codec context for the video stream
            codecContext = formatContext.GetCodecContextForStream (videoStream);
            if (codecContext.OpenDecoder () < 0) {
                throw new Exception ("couldn't open decoder");
            }

            ready = true;
        }

        protected override void UpdateStatusImpl () {
            if (Status == NodeStatus.FatalError) {
                return;
            }

            if (ready && !finished && OutputPins["out"].Status == PinStatus.Free) {
                Status = NodeStatus.Ready;
                return;
            }

            if (finished) {
                Status = NodeStatus.Exhausted;
            }

            if (Status == NodeStatus.Ready) {
                return;
            }

            Status = NodeStatus.Suspended;
        }

        //unleash libAv
        public override void Process () {
            var packet = new LibAvPacket (); // give blank parameters to packet
            int frameFinished; // handles when frame not complete

            while (formatContext.ReadFrame (packet) >= 0) {
                // Is this a packet from the video stream?
                if (packet.StreamIndex == videoStream) {
                    // allocate empty video frame that will receive decompressed data
                    var picture = new LibAvFrame ();

                    //Decode video frame
                    codecContext.DecodeVideo (out picture, packet, out frameFinished);
                    packet.Free ();

                    // Did we get a full video frame?
                    if (frameFinished != 0) {
                        if (SequenceNumber < SkipFirstFrames) {
                            SequenceNumber++;
                            continue;
                        } else {
                            var convertedFrame = new LibAvFrame (Utils.ToLibAvPixelFormat (Format), picture.Width, picture.Height);
                            picture.ConvertTo (convertedFrame);
                            var rgbFrame = convertedFrame.ToBitmapFrame ();
                            rgbFrame.SequenceNumber = SequenceNumber;
                            SequenceNumber++;
                            convertedFrame.Dispose ();
                            GetOutputPin("out").PushFrame (rgbFrame);

                            Thread.Sleep ((int)Math.Max (0.0, 1000.0f / FPS - ((DateTime.Now.Ticks - lastFrame.Ticks) / 10000.0)));
                            lastFrame = DateTime.Now;

                            return;
                        }
                    }
                }
            }

            CleanUp ();

            var finalFrame = new EndOfStreamFrame { SequenceNumber = SequenceNumber };

            GetOutputPin("out").PushFrame (finalFrame);

            Status = NodeStatus.Exhausted;
        }

        protected void CleanUp () {
            ready = false;
            finished = true;

            if (codecContext != null) {
                codecContext.Close ();
                codecContext = null;
            }

            if (formatContext != null) {
                formatContext.CloseInputFile ();
                formatContext = null;
            }
        }

        protected override void Dispose (bool disposing) {
            CleanUp ();

            base.Dispose (disposing);
        }
    }
}
