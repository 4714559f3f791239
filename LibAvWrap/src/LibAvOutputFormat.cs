/*
 * A read-only view of an AVOutputFormat description that the wrapper does not own: its short and
 * long names, MIME type, flags, and default audio and video codec IDs. Disposal frees nothing.
 */
namespace LibAvWrap
{
    using System;
    using System.Runtime.InteropServices;

    public class LibAvOutputFormat : LibAvOutputFormatBase, IDisposable
    {
        public LibAvOutputFormat(IntPtr ptr) : base(ptr)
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
        /// Returns the raw flag bits, to be tested against libavformat's AVFMT_ constants.
        /// </summary>
        public int Flags
        {
            get
            {
                unsafe
                {
                    return pointer->flags;
                }
            }
        }

        /// <summary>
        /// Each call copies the native null-terminated ANSI text into a new managed string. A null
        /// native pointer gives null.
        /// </summary>
        public string LongName
        {
            get
            {
                unsafe
                {
                    return Marshal.PtrToStringAnsi(new IntPtr(pointer->long_name));
                }
            }
        }

        public string MimeType
        {
            get
            {
                unsafe
                {
                    return Marshal.PtrToStringAnsi(new IntPtr(pointer->mime_type));
                }
            }
        }

        public string Name
        {
            get
            {
                unsafe
                {
                    return Marshal.PtrToStringAnsi(new IntPtr(pointer->name));
                }
            }
        }

        /// <summary>
        /// The container's default codec for each media type, ready to assign to a codec context's
        /// CodecId.
        /// </summary>
        public CodecID AudioCodec
        {
            get
            {
                unsafe
                {
                    return (CodecID)(pointer->audio_codec);
                }
            }
        }

        public CodecID VideoCodec
        {
            get
            {
                unsafe
                {
                    return (CodecID)(pointer->video_codec);
                }
            }
        }
    }
}
