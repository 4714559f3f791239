/*
 * The base classes of the wrappers: each holds the native pointer it wraps. The pointer and its
 * typed accessor stay inside the assembly; callers see it as an IntPtr.
 */
namespace LibAvWrap
{
    using System;

    /// <summary>
    /// The wrapper classes only hold the native pointer; none of them frees it. IntPointer returns
    /// it unchanged, so a zero pointer shows up as IntPtr.Zero.
    /// </summary>
    public unsafe class LibAvByteIOContextBase
    {
        /// <summary>
        /// UrlFClose casts this pointer to ByteIOContext**, so it holds the address of a format
        /// context's pb field, not the I/O context itself.
        /// </summary>
        internal ByteIOContext* pointer;

        public LibAvByteIOContextBase(IntPtr ptr)
        {
            pointer = (ByteIOContext*)ptr;
        }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    public unsafe class LibAvCodecContextBase
    {
        internal AVCodecContext* pointer;

        /// <summary>
        /// Only code in this assembly makes one. For example, GetCodecContextForStream wraps a
        /// context that the format context keeps in its list and frees when it is closed.
        /// </summary>
        internal LibAvCodecContextBase(IntPtr ptr)
        {
            pointer = (AVCodecContext*)ptr;
        }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    public unsafe class LibAvFormatContextBase
    {
        internal AVFormatContext* pointer;

        public LibAvFormatContextBase(IntPtr ptr)
        {
            pointer = (AVFormatContext*)ptr;
        }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    public unsafe class LibAvOutputFormatBase
    {
        internal AVOutputFormat* pointer;

        public LibAvOutputFormatBase(IntPtr ptr)
        {
            pointer = (AVOutputFormat*)ptr;
        }

        internal AVOutputFormat* Pointer { get { return pointer; } }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    public unsafe class LibAvStreamBase
    {
        internal AVStream* pointer;

        public LibAvStreamBase(IntPtr ptr)
        {
            pointer = (AVStream*)ptr;
        }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    /// <summary>
    /// This class has no constructor, so pointer stays null and IntPointer stays zero until code in
    /// the assembly sets it.
    /// </summary>
    public unsafe class LibAvFrameBase
    {
        internal AVFrame* pointer;

        internal AVFrame* Pointer { get { return pointer; } }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }

    /// <summary>
    /// Allocates the packet it wraps (empty: no data, no timestamps).
    /// </summary>
    public unsafe class LibAvPacketBase
    {
        internal AVPacket* pointer;

        /// <summary>
        /// Each new instance allocates one packet, and nothing in this class frees it.
        /// NativeMethods.delete is the call that frees a packet made by av_packet_alloc.
        /// </summary>
        public LibAvPacketBase()
        {
            pointer = NativeMethods.av_packet_alloc();
        }

        internal AVPacket* Pointer { get { return pointer; } }

        public IntPtr IntPointer { get { return (IntPtr)pointer; } }
    }
}
