/*
 * Wraps an AVCodecContext pointer and exposes its codec settings as properties, along with the
 * open, encode and close calls. To encode, set CodecId, MediaType, the size or sample rate, the
 * time base and the other settings, then call OpenEncoder. After that, call EncodeVideo or
 * EncodeAudio for each frame and Close at the end. Disposal frees nothing, so whoever allocated
 * the context still owns it.
 */
namespace LibAvWrap
{
    using System;

    public class LibAvCodecContext : LibAvCodecContextBase, IDisposable
    {
        /// <summary>
        /// Only this assembly creates these wrappers, for example LibAvStream.Codec from a stream's
        /// codec pointer.
        /// </summary>
        internal LibAvCodecContext(IntPtr ptr) : base(ptr)
        {
        }

        void DisposeManaged()
        {
        }

        #region Dispose

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Shuts down the codec opened on this context, and drops the last encoded packet. The
        /// context struct itself stays allocated.
        /// </summary>
        public unsafe void Close()
        {
            NativeMethods.avcodec_close(pointer);
            if (pointer->opaque != null)
            {
                NativeMethods.av_packet_free(&pointer->opaque);
            }
        }

        /// <summary>
        /// Encodes one frame of 16-bit samples into buf_ptr, which holds size bytes. Returns the
        /// native result without throwing: the bytes written, or a negative error code.
        /// </summary>
        public unsafe int EncodeAudio(IntPtr buf_ptr, int size, IntPtr samples)
        {
            return NativeMethods.avcodec_encode_audio(pointer, (byte*)buf_ptr, size, (short*)samples);
        }

        /// <summary>
        /// Encodes the frame's picture into buf_ptr, which holds size bytes. Returns the bytes
        /// written, zero when the encoder holds the frame back, or a negative error code. A null
        /// frame flushes the encoder: call it until it returns zero to get the held-back frames.
        /// </summary>
        public unsafe int EncodeVideo(IntPtr buf_ptr, int size, LibAvFrame f)
        {
            return NativeMethods.avcodec_encode_video(pointer, (byte*)buf_ptr, size, f == null ? null : f.Pointer);
        }

        /// <summary>
        /// Gives p the timestamps of the packet EncodeVideo last wrote, in the time base of stream st.
        /// </summary>
        public unsafe void SetPacketPts(LibAvPacket p, LibAvStream st)
        {
            AVPacket* coded = pointer->opaque;
            if (coded == null)
            {
                return;
            }
            p.Pointer->pts = coded->pts;
            p.Pointer->dts = coded->dts;
            NativeMethods.av_packet_rescale_ts(p.Pointer, pointer->time_base, st.pointer->time_base);
        }

        /// <summary>
        /// Marks p as a key frame if the packet EncodeVideo last wrote is one.
        /// </summary>
        public unsafe void HandlePacketFlagKey(LibAvPacket p)
        {
            AVPacket* coded = pointer->opaque;
            if (coded != null)
            {
                p.Pointer->flags |= coded->flags & NativeMethods.AV_PKT_FLAG_KEY;
            }
        }

        /// <summary>
        /// Decodes packet p. gotPicture is nonzero when picture holds a whole frame, with its size
        /// and format. At the end of the file, pass an empty packet until gotPicture is zero to get
        /// the frames the decoder still holds. Returns the bytes used or a negative error code.
        /// </summary>
        public unsafe int DecodeVideo(out LibAvFrame picture, LibAvPacket p, out int gotPicture)
        {
            picture = new LibAvFrame();
            int got;
            int res = NativeMethods.avcodec_decode_video(pointer, picture.Pointer, &got, p.Pointer);
            gotPicture = got;
            picture.ReadSizeAndFormat();
            return res;
        }

        /// <summary>
        /// Looks up a decoder for the current codec_id and opens it, then returns avcodec_open's
        /// code to the caller instead of throwing.
        /// </summary>
        public unsafe int OpenDecoder()
        {
            AVCodec* c = NativeMethods.avcodec_find_decoder(pointer->codec_id);
            return NativeMethods.avcodec_open(pointer, c);
        }

        /// <summary>
        /// All settings must be in place first: the lookup uses codec_id, and opening checks the
        /// rest. A missing encoder throws with the CodecID name. The open result goes through
        /// LibAvUtils.ThrowIfError and is also returned.
        /// </summary>
        public unsafe int OpenEncoder()
        {
            AVCodec* c = NativeMethods.avcodec_find_encoder(pointer->codec_id);

            if (c == null)
            {
                throw new Exception(
                    string.Format("Could not find encoder for CodecID = {0}.", (CodecID)pointer->codec_id));
            }

            /* open it */
            int res = NativeMethods.avcodec_open(pointer, c);

            LibAvUtils.ThrowIfError(res);

            return res;
        }



        public unsafe int BitRate
        {
            set
            {
                this.pointer->bit_rate = value;
            }
        }

        /// <summary>
        /// The time base is seconds per tick, written as n/d. For 25 fps video, pass 1 and 25 so
        /// each frame moves the timestamp by one.
        /// </summary>
        public unsafe void SetTimeBase(int n, int d)
        {
            pointer->time_base.num = n;
            pointer->time_base.den = d;
        }

        public unsafe int Width
        {
            get
            {
                return this.pointer->width;
            }
            set
            {
                this.pointer->width = value;
            }
        }

        public unsafe int Height
        {
            get
            {
                return this.pointer->height;
            }
            set
            {
                this.pointer->height = value;
            }
        }

        public unsafe int GopSize
        {
            get
            {
                return this.pointer->gop_size;
            }
            set
            {
                this.pointer->gop_size = value;
            }
        }

        public unsafe PixelFormat PixFmt
        {
            get
            {
                return (PixelFormat)pointer->pix_fmt;
            }
            set
            {
                this.pointer->pix_fmt = (global::PixelFormat)value;
            }
        }

        public unsafe int MaxBFrames
        {
            get
            {
                return this.pointer->max_b_frames;
            }
            set
            {
                this.pointer->max_b_frames = value;
            }
        }

        public unsafe int MbDecision
        {
            get
            {
                return this.pointer->mb_decision;
            }
            set
            {
                this.pointer->mb_decision = value;
            }
        }

        public unsafe CodecID CodecId
        {
            get
            {
                return (CodecID)this.pointer->codec_id;
            }
            set
            {
                this.pointer->codec_id = (global::CodecID)value;
            }
        }

        public unsafe int SampleRate
        {
            get
            {
                return this.pointer->sample_rate;
            }
            set
            {
                this.pointer->sample_rate = value;
            }
        }

        public unsafe int Channels
        {
            get
            {
                return this.pointer->channels;
            }
            set
            {
                this.pointer->channels = value;
            }
        }

        public unsafe MediaType MediaType
        {
            set
            {
                this.pointer->codec_type = (global::AVMediaType)value;
            }
        }

        /// <summary>
        /// Flags are stored as a plain int bitmask. Setting replaces every flag, so OR new bits
        /// into the current value to keep the old ones.
        /// </summary>
        public unsafe CodecFlags Flags
        {
            set
            {
                pointer->flags = (int)value;
            }
            get
            {
                return (CodecFlags)pointer->flags;
            }
        }
    }
}
