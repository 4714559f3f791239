/*
 * Library-wide libav helpers: error codes, logging, output format lookup and opening and closing
 * the output file of a format context. Also the libav constants (Av) and the wrapper's live-object
 * counters (GlobalVariables).
 */
namespace LibAvWrap
{
    using System;
    using System.Threading;

    public static class LibAvUtils
    {
        /// <summary>
        /// Throws with libav's text for a negative result code; zero and positive codes pass.
        /// </summary>
        public static unsafe void ThrowIfError(int result)
        {
            if (result >= 0)
            {
                return;
            }
            byte* buf = stackalloc byte[256];
            NativeMethods.av_strerror(result, buf, (UIntPtr)256);
            throw new Exception(string.Format("libav error {0}: {1}", result, new string((sbyte*)buf)));
        }

        /// <summary>
        /// Since FFmpeg 4 every codec and format is registered when the library loads, so there is
        /// nothing left to do.
        /// </summary>
        public static void RegisterAll()
        {
        }

        /// <summary>
        /// libav's default log callback already prints each message printf-style (to stderr),
        /// filtered by LogLevel, so it is kept.
        /// </summary>
        public static void UsePrintfLogger()
        {
        }

        /// <summary>
        /// libav's log level: -8 quiet, 16 errors, 24 warnings, 32 info (the default), 48 debug.
        /// </summary>
        public static int LogLevel
        {
            get { return NativeMethods.av_log_get_level(); }
            set { NativeMethods.av_log_set_level(value); }
        }

        /// <summary>
        /// Finds the output format for a short name, a file name (by its extension) or a MIME type;
        /// empty strings are not used. Returns null if none matches.
        /// </summary>
        public static unsafe LibAvOutputFormat GuessType(string shortName, string filename, string mime)
        {
            AVOutputFormat* f = NativeMethods.av_guess_format(
                string.IsNullOrEmpty(shortName) ? null : shortName,
                string.IsNullOrEmpty(filename) ? null : filename,
                string.IsNullOrEmpty(mime) ? null : mime);
            return f == null ? null : new LibAvOutputFormat((IntPtr)f);
        }

        /// <summary>
        /// Opens filename as the context's output (its pb); flags is Av.UrlWriteOnly to write.
        /// </summary>
        public static unsafe int UrlFOpen(LibAvFormatContext ctx, string filename, int flags)
        {
            return NativeMethods.avio_open(&ctx.pointer->pb, filename, flags);
        }

        /// <summary>
        /// Closes the file that pb (from LibAvFormatContext.GetPb, the address of the pb field)
        /// refers to, and clears the field.
        /// </summary>
        public static unsafe int UrlFClose(LibAvByteIOContext pb)
        {
            return NativeMethods.avio_closep((ByteIOContext**)pb.pointer);
        }
    }

    public static class Av
    {
        /// <summary>AVFMT_NOFILE: the format writes no file of its own.</summary>
        public const int AvFormatNoFile = 0x1;

        /// <summary>AVFMT_RAWPICTURE: gone since FFmpeg 4, no format sets it.</summary>
        public const int AvRawPicture = 0x20;

        /// <summary>AVFMT_GLOBALHEADER: the format wants codec headers once, not in each key frame.</summary>
        public const int AvFormatGlobalHeader = 0x40;

        /// <summary>AVIO_FLAG_WRITE.</summary>
        public const int UrlWriteOnly = 2;
    }

    /// <summary>
    /// Counts of native objects the wrapper has made, for debugging.
    /// </summary>
    public class GlobalVariables
    {
        public static readonly GlobalVariables Implementation = new GlobalVariables();

        int libAvFrames;

        public int LibAvFrames { get { return libAvFrames; } }

        public void IncreaseLibAvFrame()
        {
            Interlocked.Increment(ref libAvFrames);
        }
    }
}
