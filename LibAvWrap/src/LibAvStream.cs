/*
 * Wraps an AVStream that its format context owns, such as one returned by CreateNewStream, and
 * exposes its index, presentation timestamp and time base. Disposal frees nothing. Codec gives the
 * stream's codec context, which callers set up before opening an encoder.
 */
namespace LibAvWrap
{
    using System;

    public class LibAvStream : LibAvStreamBase, IDisposable
    {
        /// <summary>
        /// The codec context that LibAvFormatContext.CreateNewStream made for this stream.
        /// </summary>
        internal unsafe AVCodecContext* codec;

        long ptsVal;

        public LibAvStream(IntPtr ptr) : base(ptr)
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
        /// Each read makes a new wrapper around the same native pointer. A setting made through one
        /// wrapper shows up through all of them.
        /// </summary>
        public unsafe LibAvCodecContext Codec
        {
            get
            {
                return new LibAvCodecContext((IntPtr)this.codec);
            }
        }

        public unsafe int Index
        {
            get
            {
                return this.pointer->index;
            }
        }

        /// <summary>
        /// FFmpeg 5.1 streams keep no current pts of their own, so the value is kept here.
        /// </summary>
        public unsafe long PtsVal
        {
            get
            {
                return this.ptsVal;
            }
            set
            {
                this.ptsVal = value;
            }
        }

        /// <summary>
        /// Numerator and denominator of the tick unit for PtsVal. For example, 1 and 90000 gives 90
        /// kHz ticks.
        /// </summary>
        public unsafe int TimeBaseNum
        {
            set
            {
                this.pointer->time_base.num = value;
            }
            get
            {
                return this.pointer->time_base.num;
            }
        }

        public unsafe int TimeBaseDen
        {
            set
            {
                this.pointer->time_base.den = value;
            }
            get
            {
                return this.pointer->time_base.den;
            }
        }
    }
}
