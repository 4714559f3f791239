/*
 * Holds a ByteIOContext pointer without owning it, so disposal frees nothing.
 * LibAvFormatContext.GetPb creates one from the address of the format context's pb field.
 */
namespace LibAvWrap
{
    using System;

    public class LibAvByteIOContext : LibAvByteIOContextBase, IDisposable
    {
        public LibAvByteIOContext(IntPtr ptr) : base(ptr)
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
        /// Both setters replace the stored pointer without freeing the old one.
        /// </summary>
        public unsafe IntPtr IntPointer
        {
            set
            {
                pointer = (ByteIOContext*)value;
            }
        }

        internal unsafe ByteIOContext* Pointer
        {
            set
            {
                pointer = value;
            }
        }
    }
}
