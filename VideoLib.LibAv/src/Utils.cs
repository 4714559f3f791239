/*
 * Converts pixel formats and frames between VideoLib and the LibAvWrap wrapper, and exposes the
 * wrapper's log level. The static constructor switches the wrapper to its printf logger before any
 * member is first used. Frame conversion maps the pixel format first and throws
 * NotImplementedException when no mapping exists. As a result, only the formats named in the two
 * switches can cross in either direction.
 */
using System;
using LibAvWrap;
using VideoLib.Frames;
using PixelFormat = VideoLib.Frames.PixelFormat;
using SysDraw = System.Drawing;

namespace VideoLib.LibAv {
    public static class Utils {
        static Utils () {
            LibAvUtils.UsePrintfLogger ();
        }

        /// <summary>
        /// Reads and writes go straight through to the wrapper; nothing is stored here.
        /// </summary>
        public static int LogLevel { get { return LibAvUtils.LogLevel; } set { LibAvUtils.LogLevel = value; } }

        /// <summary>
        /// Six wrapper formats map across. Every other value yields Unknown, which ToBitmapFrame
        /// rejects.
        /// </summary>
        internal static PixelFormat ToVideoLibPixelFormat (this LibAvWrap.PixelFormat pixelFormat) {
            PixelFormat videoLibPixelFormat = PixelFormat.Unknown;

            switch (pixelFormat) {
                case LibAvWrap.PixelFormat.Gray:
                    videoLibPixelFormat = PixelFormat.Grey8;
                    break;
                case LibAvWrap.PixelFormat.Gray16Le:
                    videoLibPixelFormat = PixelFormat.Grey16;
                    break;
                case LibAvWrap.PixelFormat.Bgr24:
                    videoLibPixelFormat = PixelFormat.BGR24;
                    break;
                case LibAvWrap.PixelFormat.Rgb24:
                    videoLibPixelFormat = PixelFormat.RGB24;
                    break;
                case LibAvWrap.PixelFormat.Bgra32:
                    videoLibPixelFormat = PixelFormat.BGRA32;
                    break;
                case LibAvWrap.PixelFormat.Rgba32:
                    videoLibPixelFormat = PixelFormat.RGBA32;
                    break;
            }
            return videoLibPixelFormat;
        }

        internal static LibAvWrap.PixelFormat ToLibAvPixelFormat(this PixelFormat formatType)
        {
            switch (formatType)
            {
                case PixelFormat.Grey8:
                    return LibAvWrap.PixelFormat.Gray;
                case PixelFormat.Grey16:
                    return LibAvWrap.PixelFormat.Gray16Le;
                case PixelFormat.RGB24:
                    return LibAvWrap.PixelFormat.Rgb24;
                case PixelFormat.BGR24:
                    return LibAvWrap.PixelFormat.Bgr24;
                // Formats without alpha share the four-channel layout, so BGR32 converted there
                // and back comes out as BGRA32.
                case PixelFormat.BGRA32:
                case PixelFormat.BGR32:
                    return LibAvWrap.PixelFormat.Bgra32;
                case PixelFormat.RGBA32:
                case PixelFormat.RGB32:
                    return LibAvWrap.PixelFormat.Rgba32;
                default:
                    return LibAvWrap.PixelFormat.Unknown;
            }
        }

        internal static LibAvFrame ToLibAvFrame(this BitmapFrame bitmapFrame)
        {
            var libAvFormatType = bitmapFrame.Format.ToLibAvPixelFormat();
            // Unknown is checked here so that an unmapped format fails before a wrapper frame is
            // built.
            if (libAvFormatType == LibAvWrap.PixelFormat.Unknown)
            {
                throw new NotImplementedException();
            }

            // The two constructors order their arguments differently: the format comes second here
            // and last for BitmapFrame.
            return new LibAvFrame(bitmapFrame.Data, libAvFormatType, bitmapFrame.Width, bitmapFrame.Stride, bitmapFrame.Height);
        }

        internal static BitmapFrame ToBitmapFrame(this LibAvFrame libAvFrame)
        {
            var formatType = libAvFrame.PixelFormat.ToVideoLibPixelFormat();
            if (formatType == PixelFormat.Unknown)
            {
                throw new NotImplementedException();
            }

            // Width, stride and height come straight from the wrapper frame, so any row padding
            // carries over.
            return new BitmapFrame(libAvFrame.Scan0, libAvFrame.Width, libAvFrame.Stride, libAvFrame.Height, formatType);
        }
    }
}
