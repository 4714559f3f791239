/*
 * Wraps a native AVPacket that this object owns. Disposal frees the packet's payload with
 * av_free_packet, deletes the struct, and sets the pointer to null so that disposing again does
 * nothing. Data, size and stream index are read and written directly on the struct, which is what
 * LibAvFormatContext's ReadFrame and WriteFrame work with.
 */
namespace LibAvWrap
{
    using System;

    public class LibAvPacket : LibAvPacketBase, IDisposable
    {
        /// <summary>
        /// The payload is freed first because av_free_packet reads it through the struct. Once the
        /// struct is deleted, the payload could no longer be reached.
        /// </summary>
        unsafe void DisposeManaged()
        {
            if (pointer != null)
            {
                NativeMethods.av_free_packet(pointer);
                NativeMethods.delete(pointer);
                pointer = null;
            }
        }

        unsafe void DisposeUnmanaged()
        {
            if (pointer != null)
            {
                NativeMethods.av_free_packet(pointer);
                NativeMethods.delete(pointer);
                pointer = null;
            }
        }

        #region Dispose

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.DisposeUnmanaged();
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LibAvPacket()
        {
            this.Dispose(false);
        }

        #endregion

        public unsafe byte* GetData()
        {
            return pointer->data;
        }

        /// <summary>
        /// Stores only the pointer. The caller keeps the buffer alive and sets Size to match it.
        /// </summary>
        public unsafe void SetData(IntPtr d)
        {
            pointer->data = (byte*)d;
        }

        /// <summary>
        /// Frees the payload but keeps the struct, so the packet can be passed to ReadFrame again.
        /// </summary>
        public unsafe void Free()
        {
            NativeMethods.av_free_packet(pointer);
        }

        public unsafe int Size
        {
            get
            {
                return pointer->size;
            }
            set
            {
                pointer->size = value;
            }
        }

        public unsafe int StreamIndex
        {
            get
            {
                return pointer->stream_index;
            }
            set
            {
                pointer->stream_index = value;
            }
        }
    }
}
