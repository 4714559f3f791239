/*
 * Converts frames pixel by pixel into a new frame of another format, carrying over the sequence
 * number. ConvertDatatype reads each component as a double through ReadComponent and normalises it
 * by the input maximum. It then applies the scale and offset, rescales to the output maximum, and
 * either clamps or wraps before WriteComponent stores it. The two component helpers are internal
 * and are also used by DiffFilter.
 */
using System;
using VideoLib.Frames;

namespace VideoLib.Filters
{
    public partial class ConvertFilter
    {
        private static BitmapFrame ConvertBGR24ToGrey8(BitmapFrame inputFrame)
        {
            var outputFrame = new BitmapFrame(inputFrame.Width, inputFrame.Height, PixelFormat.Grey8) { SequenceNumber = inputFrame.SequenceNumber };
            for (int y = 0; y < inputFrame.Height; y++)
            {
                int i = y * inputFrame.Stride, o = y * outputFrame.Stride;
                // Luma weights apply to B, G, R in that byte order, and the +0.5 turns the
                // truncating cast into rounding. For example, pure red (0,0,255) gives 76.245 +
                // 0.5, which becomes 76.
                for (int x = 0; x < inputFrame.Width; x++, i += 3)
                    outputFrame.Data[o + x] = (byte)(0.114f * inputFrame.Data[i] + 0.587f * inputFrame.Data[i + 1] + 0.299f * inputFrame.Data[i + 2] + 0.5f);
            }
            return outputFrame;
        }

        private static BitmapFrame ConvertDatatype(BitmapFrame inputFrame, PixelFormat outputFormat, float scaleFactor, float offset, bool clamp)
        {
            PixelFormat inputFormat = inputFrame.Format;
            var outputFrame = new BitmapFrame(inputFrame.Width, inputFrame.Height, outputFormat) { SequenceNumber = inputFrame.SequenceNumber };
            int inComponents = inputFormat.ComponentsPerPixel(), outComponents = outputFormat.ComponentsPerPixel();
            int inBytes = inputFormat.BytesPerComponent(), outBytes = outputFormat.BytesPerComponent();
            double inMax = inputFormat.MaxValue(), outMax = outputFormat.MaxValue();
            double outMin = outputFormat.MinValue(), outRange = outMax - outMin + 1;
            bool isFloat = (outputFormat & (PixelFormat.Single | PixelFormat.Double)) != 0;

            for (int y = 0; y < inputFrame.Height; y++)
            {
                for (int x = 0; x < inputFrame.Width; x++)
                {
                    // Offsets are computed from each frame's own stride, so padded rows are
                    // skipped correctly.
                    int i = y * inputFrame.Stride + x * inComponents * inBytes;
                    int o = y * outputFrame.Stride + x * outComponents * outBytes;
                    double value = 0;
                    for (int c = 0; c < outComponents; c++, o += outBytes)
                    {
                        if (c < inComponents)
                        {
                            // For example, Grey16 value 32768 to Grey8 with scale 1 and offset 0
                            // gives 32768/65535 × 255 ≈ 127.502, which is written as 128.
                            value = ReadComponent(inputFrame.Data, i + c * inBytes, inputFormat) / inMax * scaleFactor + offset;
                            value *= outMax;
                            if (clamp)
                                value = ConvertFilter.clamp((float)value, (float)outMin, (float)outMax);
                            else if (!isFloat)
                                value = value - Math.Floor((value - outMin) / outRange) * outRange;
                        }
                        else if (c == 3)
                            value = outMax; // grey expanded to colour: full alpha

                        WriteComponent(outputFrame.Data, o, outputFormat, value);
                    }
                }
            }
            return outputFrame;
        }

        internal static double ReadComponent(byte[] data, int index, PixelFormat format)
        {
            // Only the element-type bits matter here. Short and Int are read as unsigned in
            // machine byte order, and Half is not handled, so it throws.
            switch (format & PixelFormat.TypeMask)
            {
                case PixelFormat.Byte: return data[index];
                case PixelFormat.Short: return BitConverter.ToUInt16(data, index);
                case PixelFormat.Int: return BitConverter.ToUInt32(data, index);
                case PixelFormat.Single: return BitConverter.ToSingle(data, index);
                case PixelFormat.Double: return BitConverter.ToDouble(data, index);
                default: throw new NotSupportedException(string.Format("Cannot read components of \"{0}\".", format));
            }
        }

        internal static void WriteComponent(byte[] data, int index, PixelFormat format, double value)
        {
            byte[] bytes;
            switch (format & PixelFormat.TypeMask)
            {
                // Integer types are rounded before the cast; other types are written as bytes and
                // copied into place.
                case PixelFormat.Byte: data[index] = (byte)Math.Round(value); return;
                case PixelFormat.Short: bytes = BitConverter.GetBytes((ushort)Math.Round(value)); break;
                case PixelFormat.Int: bytes = BitConverter.GetBytes((uint)Math.Round(value)); break;
                case PixelFormat.Single: bytes = BitConverter.GetBytes((float)value); break;
                case PixelFormat.Double: bytes = BitConverter.GetBytes(value); break;
                default: throw new NotSupportedException(string.Format("Cannot write components of \"{0}\".", format));
            }
            Buffer.BlockCopy(bytes, 0, data, index, bytes.Length);
        }
    }
}
