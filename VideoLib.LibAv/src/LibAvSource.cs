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
        bool endOfFile;// true once every packet is read: the decoder is then drained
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
            Format = PixelFormat.BGR24;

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
            if (Status == NodeStatus.Stopped) {
                return;
            }

            if (ready && !finished && OutputPins["out"].Status == PinStatus.Ready) {
                Status = NodeStatus.Ready;
                return;
            }

            if (finished) {
                Status = NodeStatus.Finished;
                return;
            }

            if (Status == NodeStatus.Ready) {
                return;
            }

            Status = NodeStatus.Waiting;
        }

        //unleash libAv
        public override void Process () {
            using (var packet = new LibAvPacket ()) { // give blank parameters to packet
            int frameFinished; // handles when frame not complete

            // after the last packet, an empty one gets the frames the decoder still holds
            while (endOfFile || formatContext.ReadFrame (packet) >= 0 || (endOfFile = true)) {
                // Is this a packet from the video stream?
                if (endOfFile || packet.StreamIndex == videoStream) {
                    // video frame that receives decompressed data
                    LibAvFrame picture;

                    //Decode video frame
                    codecContext.DecodeVideo (out picture, packet, out frameFinished);
                    packet.Free ();

                    // Did we get a full video frame?
                    if (frameFinished == 0) {
                        picture.Dispose ();
                        if (endOfFile) {
                            break;
                        }
                    } else {
                        if (SequenceNumber < SkipFirstFrames) {
                            SequenceNumber++;
                            picture.Dispose ();
                            continue;
                        } else {
                            var convertedFrame = new LibAvFrame (Utils.ToLibAvPixelFormat (Format), picture.Width, picture.Height);
                            picture.ConvertTo (convertedFrame);
                            picture.Dispose ();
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
                } else {
                    packet.Free ();
                }
            }
            }

            CleanUp ();

            var finalFrame = new EndOfStreamFrame { SequenceNumber = SequenceNumber };

            GetOutputPin("out").PushFrame (finalFrame);

            Status = NodeStatus.Finished;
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
