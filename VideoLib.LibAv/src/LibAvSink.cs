using System;
using System.Runtime.InteropServices;
using LibAvWrap;
using VideoLib.Frames;
using System.IO;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace VideoLib.LibAv {
    /// <summary>
    /// Save frames to a video file (calling LibAv)
    /// </summary>
    public class LibAvSink : Node, IDisposable {
        LibAvFormatContext formatContext;
        LibAvStream videoStream;
        LibAvFrame picture;
        LibAvFrame tmp_picture;
        int frame_count;
        bool open;
        public string Filename { get; set; }
        public int FrameRate {get; set;}
        public int BitRate {get; set;}
        public int VideoBufferSize {get; set; }
        public int Width {get; protected set; }
        public int Height {get; protected set; }
        public override string Name {
            get {
                return string.Format ("{0}({1})", base.Name, Path.GetFileName (Filename));
            }
        }

        static LibAvSink () {
            LibAvUtils.RegisterAll ();
            LibAvUtils.UsePrintfLogger ();
        }

        public LibAvSink (string filename) {
            Filename = filename;
            FrameRate = 25;
            BitRate = 100000000;
            VideoBufferSize = 200000;

            AddInputPin ("in");
        }
        IntPtr videoBuffer = IntPtr.Zero;

        public override void Process () {
            var inputFrame = GetInputFrame ("in");
            if (inputFrame is EndOfStreamFrame) {
                CloseVideoFile ();
            }
            if (PassOnEndOfStreamFrame (inputFrame)) {
                return;
            }

            var bitmapFrame = CastFrameTo<BitmapFrame> (inputFrame);
            if (!open) {
                // the video takes the size of the first frame
                Width = bitmapFrame.Width;
                Height = bitmapFrame.Height;
                OpenVideoFile ();
            }
            WriteVideoFrame (bitmapFrame);
        }

        protected override void Dispose (bool disposing) {
            CloseVideoFile ();
            base.Dispose (disposing);
        }

        private void OpenVideoFile () {
            // auto detect the output format from the name. default is mpeg.
            // Note that the chosen output format will control which encoders are called by default.
            LibAvOutputFormat format = LibAvUtils.GuessType ("", Filename, "");

            // allocate the output media context
            formatContext = new LibAvFormatContext {
                Filename = Filename,
                OutputFormat = format
            };

            // add audio and video streams using the default format codecs and initialize the codecs
            if (formatContext.OutputFormat.VideoCodec != CodecID.NONE) {
                videoStream = AddVideoStream ();
            }

            if (formatContext.SetParameters (IntPtr.Zero) < 0) {
                throw new Exception ("Invalid output format parameters.");
            }

            if (videoStream != null && videoStream.IntPointer != IntPtr.Zero) {
                OpenVideo ();
            }

            if ((formatContext.OutputFormat.Flags & Av.AvFormatNoFile) == 0) {
                MakeDirs (Filename);
                LibAvUtils.ThrowIfError (LibAvUtils.UrlFOpen (formatContext, Filename, Av.UrlWriteOnly));
            }

            LibAvUtils.ThrowIfError (formatContext.WriteHeader ());

            open = true;
        }

        static void MakeDirs (string filename) {
            var fi = new FileInfo(filename);
            var di = fi.Directory;
            if (!di.Exists) {
                di.Create ();
            }
        }

        private void CloseVideoFile () {
            if (!open) {
                return;
            }

            open = false;

            // write the frames the encoder still holds
            while (EncodeAndWriteFrame (videoStream.Codec, null) > 0) {
            }

            formatContext.WriteTrailer ();

            // close each codec
            videoStream.Codec.Close ();
            picture.Dispose ();
            if (tmp_picture != null) {
                tmp_picture.Dispose ();
            }
            if (videoBuffer != IntPtr.Zero) {
                Marshal.FreeHGlobal (videoBuffer);
                videoBuffer = IntPtr.Zero;
            }

            if ((formatContext.OutputFormat.Flags & Av.AvFormatNoFile) == 0) {
                // close the output file
                LibAvUtils.UrlFClose (formatContext.GetPb ());
            }

            // free the stream
            formatContext.Dispose ();
        }

        private void WriteVideoFrame (BitmapFrame bitmapFrame) {
            var pixelFormat = Utils.ToLibAvPixelFormat (bitmapFrame.Format);

            var frame = new LibAvFrame (bitmapFrame.Data, pixelFormat, bitmapFrame.Width, bitmapFrame.Stride, bitmapFrame.Height);
            WriteVideoFrame (frame, pixelFormat);
            frame.Dispose ();
        }

        private void WriteVideoFrame (LibAvFrame pict, LibAvWrap.PixelFormat pixelFormat) {
            var codecContext = videoStream.Codec;

            if (codecContext.PixFmt != pixelFormat) {
                // as we only generate a YUV420P picture, we must convert it
                // to the codec pixel format if needed
                pict.ConvertTo (picture);
                pict = picture;
            }

            EncodeAndWriteFrame (codecContext, pict);

            frame_count++;
        }

        /// <summary>
        /// Encodes pict (null flushes the encoder) and writes the packet it gives, if any.
        /// </summary>
        /// <returns>The packet's size, 0 if there is none.</returns>
        private int EncodeAndWriteFrame (LibAvCodecContext codecContext, LibAvFrame pict) {
            int length = codecContext.EncodeVideo (videoBuffer, VideoBufferSize, pict);
            if (length > 0) {
                var packet = new LibAvPacket ();
                codecContext.SetPacketPts (packet, videoStream);
                codecContext.HandlePacketFlagKey (packet);
                packet.StreamIndex = videoStream.Index;
                packet.SetData (videoBuffer);
                packet.Size = length;

                // write the compressed frame in the media file
                LibAvUtils.ThrowIfError (formatContext.WriteFrame (packet));

                packet.Dispose ();
            }
            return length;
        }

        private LibAvStream AddVideoStream () {
            // Add a video stream to the container (fmt_ctx)
            var stream = formatContext.CreateNewStream (0);
            var codecContext = stream.Codec;

            codecContext.CodecId = formatContext.OutputFormat.VideoCodec;
            codecContext.MediaType = MediaType.Video;
            codecContext.BitRate = BitRate;
            codecContext.Width = Width; // resolution must be a multiple of two
            codecContext.Height = Height;  // resolution must be a multiple of two
            codecContext.SetTimeBase (1, FrameRate);
            if ((formatContext.OutputFormat.Flags & Av.AvFormatGlobalHeader) != 0) {
                codecContext.Flags |= CodecFlags.GlobalHeader;
            }

            /* emit one intra frame every twelve frames at most */
            codecContext.GopSize = 12;
            codecContext.PixFmt = LibAvWrap.PixelFormat.Yuv420P; // it will be converted later if needed
            if (codecContext.CodecId == CodecID.MPEG2VIDEO) {
                /* just for testing, we also add B frames */
                codecContext.MaxBFrames = 2;
            }
            if (codecContext.CodecId == CodecID.MPEG1VIDEO) {
                /* Needed to avoid using macroblocks in which some coeffs overflow.
                 This does not happen with normal video, it just happens here as
                 the motion of the chroma plane does not match the luma plane. */
                codecContext.MbDecision = 2;
            }
            return stream;
        }

        private void OpenVideo () {
            // Pull the opened codec from the stream
            var c = videoStream.Codec;
            LibAvUtils.ThrowIfError (c.OpenEncoder ());

            if ((formatContext.OutputFormat.Flags & Av.AvRawPicture)==0) {
                // Allocate output buffer. A frame that does not fit is lost, and at the best
                // quality an MPEG frame can take up to about 8 bytes a pixel.
                VideoBufferSize = Math.Max (VideoBufferSize, 8 * c.Width * c.Height + 10000);
                videoBuffer = Marshal.AllocHGlobal (VideoBufferSize);
            }

            // Alloc picture
            picture = new LibAvFrame (c.PixFmt, c.Width, c.Height);

            // If the output format is not YUV420P, then a temporary YUV420P picture is needed too. It is then converted to the required output format
            if (c.PixFmt != LibAvWrap.PixelFormat.Yuv420P) {
                tmp_picture = new LibAvFrame (LibAvWrap.PixelFormat.Yuv420P, c.Width, c.Height);
            }
        }
    }
}
