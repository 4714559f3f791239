/*
 * Wraps an AVFormatContext for reading and writing media files. Reading goes FindStreamInfo, then
 * FindFirstVideoStream, then repeated ReadFrame calls into a packet, then CloseInputFile. Writing
 * sets OutputFormat and the parameters, adds streams with CreateNewStream, then calls WriteHeader,
 * WriteFrame for each packet and WriteTrailer, in that order. Except for stream creation, native
 * return codes are passed back unchanged.
 */
namespace LibAvWrap
{
    using System;
    using System.Runtime.InteropServices;

    public partial class LibAvFormatContext : LibAvFormatContextBase, IDisposable
    {
        /// <summary>
        /// Decides whether disposal calls av_free on the context. The constructor sets it to false,
        /// so wrapping an existing pointer leaves freeing to its owner.
        /// </summary>
        bool need_to_free;

        public LibAvFormatContext(IntPtr ptr) : base(ptr)
        {
            this.need_to_free = false;
        }

        unsafe void DisposeManaged()
        {
            if (need_to_free)
            {
                if (pointer != null)
                {
                    FreeCodecContexts();
                    NativeMethods.av_free(pointer);
                    pointer = null;
                }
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
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public unsafe void CloseInputFile()
        {
            FreeCodecContexts();
            NativeMethods.av_close_input_file(pointer);
            pointer = null;
        }

        /// <summary>
        /// The new stream gets id as its id. The context owns the stream, so the returned wrapper
        /// must not be used after the context is gone.
        /// </summary>
        public unsafe LibAvStream CreateNewStream(int id)
        {
            AVStream* str = NativeMethods.av_new_stream(pointer, id);
            if (str == null)
            {
                throw new Exception("Could not allocate stream.");
            }
            LibAvStream result = new LibAvStream((IntPtr)str);
            AddStreamCodec(result);
            return result;
        }

        /// <summary>
        /// Copies url into unmanaged ANSI memory for dump_format, which logs the context's streams,
        /// then frees the copy. isOutput chooses input or output labelling.
        /// </summary>
        public unsafe void DumpFormat(int index, string url, bool isOutput)
        {
            // Allocate the memory

            IntPtr ptrFile = Marshal.StringToHGlobalAnsi(url);
            sbyte* file = (sbyte*)ptrFile.ToPointer();

            // Perform the desired operation

            NativeMethods.dump_format(pointer, index, file, isOutput ? 1 : 0);

            // Release the memory

            Marshal.FreeHGlobal(ptrFile);
        }

        /// <summary>
        /// Checks streams in order and returns the first one whose codec type is video, or -1 if
        /// there is none. With audio at 0 and video at 1, it returns 1.
        /// </summary>
        public int FindFirstVideoStream()
        {
            for (int i = 0; i < NbStreams; ++i)
            {
                if (GetCodecTypeForStream(i) == MediaType.Video)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads data to fill in the codec settings for every stream. A negative result means
        /// failure.
        /// </summary>
        public unsafe int FindStreamInfo()
        {
            return NativeMethods.av_find_stream_info(pointer);
        }

        /// <summary>
        /// Fills p with the next packet from any stream, so check p.StreamIndex to see where it
        /// belongs. Returns a negative value at end of file or on error.
        /// </summary>
        public unsafe int ReadFrame(LibAvPacket p)
        {
            return NativeMethods.av_read_frame(pointer, p.Pointer);
        }

        public unsafe int SetParameters(IntPtr ptr)
        {
            return NativeMethods.av_set_parameters(pointer, (AVFormatParameters*)ptr);
        }

        /// <summary>
        /// Wraps the address of the pb field, not the value stored in it.
        /// </summary>
        public unsafe LibAvByteIOContext GetPb()
        {
            return new LibAvByteIOContext(new IntPtr(&pointer->pb));
        }

        public unsafe int WriteFrame(LibAvPacket p)
        {
            return NativeMethods.av_write_frame(pointer, p.Pointer);
        }

        /// <summary>
        /// Write the header after all streams exist and before any WriteFrame. The trailer goes
        /// after the last frame.
        /// </summary>
        public unsafe int WriteHeader()
        {
            CopyCodecParameters();
            return NativeMethods.av_write_header(pointer);
        }

        public unsafe void WriteTrailer()
        {
            NativeMethods.av_write_trailer(pointer);
        }

        /// <summary>
        /// Reads the file name as ANSI text up to its first null byte. The setter stores a copy.
        /// </summary>
        public unsafe string Filename
        {
            get
            {
                return Marshal.PtrToStringAnsi(new IntPtr(pointer->filename));
            }
            set
            {
                NativeMethods.av_free(pointer->filename);
                pointer->filename = NativeMethods.av_strdup(value);
            }
        }

        public unsafe int NbStreams
        {
            get
            {
                return (int)(pointer->nb_streams);
            }
        }

        /// <summary>
        /// Returns null when no output format is set. The setter stores value's native pointer.
        /// </summary>
        public unsafe LibAvOutputFormat OutputFormat
        {
            get
            {
                AVOutputFormat* a = pointer->oformat;
                if (a == null)
                {
                    return null;
                }

                return new LibAvOutputFormat((IntPtr)a);
            }
            set
            {
                pointer->oformat = value.Pointer;
            }
        }
    }
}
