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

        public static int LogLevel { get { return LibAvUtils.LogLevel; } set { LibAvUtils.LogLevel = value; } }

        internal static PixelFormat ToVideoLibPixelFormat (this LibAvWrap.PixelFormat pixelFormat) {
            PixelFormat videoLibPixelFormat = PixelFormat.Unknown;

            switch (pixelFormat) {
                case LibAvWrap.PixelFormat.Gray:
                    videoLibPixelFormat = PixelFormat.Gray;
                    break;
                case LibAvWrap.PixelFormat.Gray16Le:
                    videoLibPixelFormat = PixelFormat.Gray16Le;
                    break;
                case LibAvWrap.PixelFormat.Bgr24:
                    videoLibPixelFormat = PixelFormat.Bgr24;
                    break;
                case LibAvWrap.PixelFormat.Rgb24:
                    videoLibPixelFormat = PixelFormat.Rgb24;
                    break;
                case LibAvWrap.PixelFormat.Bgra32:
                    videoLibPixelFormat = PixelFormat.Bgra32;
                    break;
                case LibAvWrap.PixelFormat.Rgba32:
                    videoLibPixelFormat = PixelFormat.Rgba32;
                    break;
            }
            return videoLibPixelFormat;
        }

        internal static LibAvWrap.PixelFormat ToLibAvPixelFormat(this PixelFormat formatType)
        {
            switch (formatType)
            {
                case PixelFormat.Gray:
                    return LibAvWrap.PixelFormat.Gray;
                case PixelFormat.Gray16Le:
                    return LibAvWrap.PixelFormat.Gray16Le;
                case PixelFormat.Rgb24:
                    return LibAvWrap.PixelFormat.Rgb24;
                case PixelFormat.Bgr24:
                    return LibAvWrap.PixelFormat.Bgr24;
                case PixelFormat.Bgra32:
                case PixelFormat.Bgr32:
                    return LibAvWrap.PixelFormat.Bgra32;
                case PixelFormat.Rgba32:
                case PixelFormat.Rgb32:
                    return LibAvWrap.PixelFormat.Rgba32;
                default:
                    return LibAvWrap.PixelFormat.Unknown;
            }
        }

        internal static LibAvFrame ToLibAvFrame(this BitmapFrame bitmapFrame)
        {
            var libAvFormatType = bitmapFrame.Format.ToLibAvPixelFormat();
            if (libAvFormatType == LibAvWrap.PixelFormat.Unknown)
            {
                throw new NotImplementedException();
            }

            return new LibAvFrame(bitmapFrame.Data, libAvFormatType, bitmapFrame.Width, bitmapFrame.Stride, bitmapFrame.Height);
        }

        internal static BitmapFrame ToBitmapFrame(this LibAvFrame libAvFrame)
        {
            var formatType = libAvFrame.PixelFormat.ToVideoLibPixelFormat();
            if (formatType == PixelFormat.Unknown)
            {
                throw new NotImplementedException();
            }

            return new BitmapFrame(libAvFrame.Scan0, libAvFrame.Width, libAvFrame.Stride, libAvFrame.Height, formatType);
        }
    }
}
