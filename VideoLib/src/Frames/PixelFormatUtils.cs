using System;
using System.Drawing.Imaging;

namespace VideoLib.Frames
{
    /// <summary>
    /// Convenience functions for pixel formats and conversions. Use the extension methods for
    /// methods that are called like member methods of <see cref="PixelFormat"/>.
    /// </summary>
    public static class PixelFormatUtils
    {
        /// <summary>
        /// Returns the corresponding VideoLib pixel format for a given .Net pixel format.
        /// </summary>
        public static PixelFormat ToVideoLibPixelFormat(this System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed: return VideoLib.Frames.PixelFormat.Grey8;
                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale: return VideoLib.Frames.PixelFormat.Grey16;
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb: return VideoLib.Frames.PixelFormat.BGR24;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb: return VideoLib.Frames.PixelFormat.BGR32;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb: return VideoLib.Frames.PixelFormat.BGRA32;
                default: return VideoLib.Frames.PixelFormat.Unknown;
            }
        }

        /// <summary>
        /// Returns the corresponding VideoLib pixel format for the pixel format of a given bitmap.
        /// </summary>
        public static PixelFormat VideoLibPixelFormat(this System.Drawing.Bitmap bitmap)
        {
            return bitmap.PixelFormat.ToVideoLibPixelFormat();
        }

        public static System.Drawing.Imaging.PixelFormat ToImagingPixelFormat(this PixelFormat formatType)
        {
            switch (formatType)
            {
                case PixelFormat.Unknown: return System.Drawing.Imaging.PixelFormat.Undefined;
                case PixelFormat.Grey8: return System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
                case PixelFormat.Grey16: return System.Drawing.Imaging.PixelFormat.Format16bppGrayScale;
                case PixelFormat.BGR24: return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                case PixelFormat.BGR32: return System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                case PixelFormat.BGRA32: return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                default: return System.Drawing.Imaging.PixelFormat.Undefined;
            }
        }

        public static int BytesPerComponent(this PixelFormat format)
        {
            switch (format & PixelFormat.TypeMask)
            {
                case PixelFormat.Byte: return 1;
                case PixelFormat.Short: return 2;
                case PixelFormat.Half: return 2;
                case PixelFormat.Int: return 4;
                case PixelFormat.Single: return 4;
                case PixelFormat.Double: return 8;
                default: throw new NotSupportedException(string.Format("Unknown bytes per component for \"{0}\".", format));
            }
        }

        public static int BytesPerPixel(this PixelFormat format)
        {
            return format.ComponentsPerPixel() * format.BytesPerComponent();
        }

        public static int ComponentsPerPixel(this PixelFormat format)
        {
            PixelFormat layout = format & PixelFormat.LayoutMask;

            if ((layout & PixelFormat.Grey) != 0) return 1;

            if ((layout & PixelFormat.ThreeColours) != 0) return 3;

            if ((layout & PixelFormat.FourColours) != 0) return 4;

            throw new NotSupportedException(string.Format("Unknown Format \"{0}\".", format));
        }



        public static PixelFormat GetDataType(this PixelFormat format)
        {
            return format & PixelFormat.TypeMask;
        }

        public static PixelFormat GetLayout(this PixelFormat format)
        {
            return format & PixelFormat.LayoutMask;
        }

        /// <summary>
        /// Returns the natural maximum value that an image of a given pixel format can contain. For floating point pixel
        /// types, this will always return 1.0 (however, returned image may wind up to be >1.0 in certain situations).
        /// </summary>
        /// <param name="format">Pixel format to use for the calculation.</param>
        /// <returns>Maximum value that can be represented.</returns>
        public static double MaxValue(this PixelFormat format)
        {
            PixelFormat type = format & PixelFormat.TypeMask;

            switch (type)
            {
                case PixelFormat.Byte: return byte.MaxValue;
                case PixelFormat.Short: return ushort.MaxValue;
                case PixelFormat.Int: return uint.MaxValue;
                case PixelFormat.Half: return 1.0f;
                case PixelFormat.Single: return 1.0f;
                case PixelFormat.Double: return 1.0;
                default: throw new ArgumentException(string.Format("Type \"{0}\" is not supported (pixel format \"{1}\") not implemented.", type, format), "format");
            }
        }

        /// <summary>
        /// Returns the natural minimum value that an image of a given pixel format can contain. For floating point pixel
        /// types, this will always return 0.0 (however, returned image may wind up to be negative in certain situations).
        /// </summary>
        /// <param name="format">Pixel format to use for the calculation.</param>
        /// <returns>Minimum value that can be represented.</returns>
        public static double MinValue(this PixelFormat format)
        {
            PixelFormat type = format & PixelFormat.TypeMask;

            switch (type)
            {
                case PixelFormat.Byte: return byte.MinValue;
                case PixelFormat.Short: return ushort.MinValue;
                case PixelFormat.Int: return uint.MinValue;
                case PixelFormat.Half: return 0.0f;
                case PixelFormat.Single: return 0.0f;
                case PixelFormat.Double: return 0.0;
                default: throw new ArgumentException(string.Format("Type \"{0}\" is not supported (pixel format \"{1}\") not implemented.", type, format), "format");
            }
        }
    }
}
