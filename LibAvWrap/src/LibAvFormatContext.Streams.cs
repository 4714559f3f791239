/*
 * The rest of LibAvFormatContext: opening an input file or allocating an output context, and the
 * codec contexts of its streams. FFmpeg 5.1 streams no longer carry a codec context, so the format
 * context makes one for each stream asked for, hands its settings to the stream before the header
 * is written, and frees them all when the context is closed.
 */
namespace LibAvWrap
{
    using System;
    using System.Collections.Generic;

    public partial class LibAvFormatContext
    {
        readonly List<IntPtr> codecContexts = new List<IntPtr>();
        readonly List<LibAvStream> newStreams = new List<LibAvStream>();

        /// <summary>
        /// Allocates an empty context to write to: set Filename and OutputFormat, then add streams.
        /// Disposal frees it.
        /// </summary>
        public unsafe LibAvFormatContext() : base((IntPtr)NativeMethods.avformat_alloc_context())
        {
            this.need_to_free = true;
        }

        /// <summary>
        /// Opens filename for reading. If it cannot be opened, IntPointer stays zero.
        /// CloseInputFile closes and frees it.
        /// </summary>
        public unsafe LibAvFormatContext(string filename) : base(IntPtr.Zero)
        {
            AVFormatContext* s = null;
            if (NativeMethods.avformat_open_input(&s, filename, IntPtr.Zero, IntPtr.Zero) >= 0)
            {
                pointer = s;
            }
            this.need_to_free = false;
        }

        public unsafe MediaType GetCodecTypeForStream(int i)
        {
            return (MediaType)pointer->streams[i]->codecpar->codec_type;
        }

        /// <summary>
        /// A codec context set up from stream i's parameters, ready for OpenDecoder. The format
        /// context owns it.
        /// </summary>
        public unsafe LibAvCodecContext GetCodecContextForStream(int i)
        {
            AVCodecContext* c = NewCodecContext();
            LibAvUtils.ThrowIfError(NativeMethods.avcodec_parameters_to_context(c, pointer->streams[i]->codecpar));
            return new LibAvCodecContext((IntPtr)c);
        }

        unsafe void AddStreamCodec(LibAvStream stream)
        {
            stream.codec = NewCodecContext();
            newStreams.Add(stream);
        }

        unsafe AVCodecContext* NewCodecContext()
        {
            AVCodecContext* c = NativeMethods.avcodec_alloc_context3(null);
            codecContexts.Add((IntPtr)c);
            return c;
        }

        /// <summary>
        /// Gives each new stream its codec's settings and time base; the header is written from them.
        /// </summary>
        unsafe void CopyCodecParameters()
        {
            foreach (LibAvStream stream in newStreams)
            {
                LibAvUtils.ThrowIfError(NativeMethods.avcodec_parameters_from_context(stream.pointer->codecpar, stream.codec));
                stream.pointer->time_base = stream.codec->time_base;
            }
        }

        unsafe void FreeCodecContexts()
        {
            foreach (IntPtr p in codecContexts)
            {
                AVCodecContext* c = (AVCodecContext*)p;
                if (c->opaque != null)
                {
                    NativeMethods.av_packet_free(&c->opaque);
                }
                NativeMethods.avcodec_free_context(&c);
            }
            codecContexts.Clear();
            newStreams.Clear();
        }
    }
}
