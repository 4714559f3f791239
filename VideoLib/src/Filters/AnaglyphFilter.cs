/*
 * Merges a left and a right video frame into one anaglyph frame. Process takes one frame from each
 * input pin and passes on an end-of-stream frame. It requires both frames to be bitmaps of equal
 * size, pixel format and sequence number. GetColourMixing turns the chosen Method into two 3x3
 * coefficient matrices, and the pixel format picks one of three loops that weight each eye's red,
 * green and blue into the output's channels. The result goes to the "out" pin as a new frame
 * carrying the left frame's sequence number.
 */
using System;
using System.Windows.Forms;
using VideoLib.Frames;
using VideoLib.Parameters;
using VideoLib.Utils;

namespace VideoLib.Filters
{
    /// <summary>
    /// Each value selects one pair of coefficient tables in GetColourMixing; any other value makes
    /// that method throw.
    /// </summary>
    public enum AnaglyphMethod
    {
        True,
        Grey,
        Colour,
        HalfColour
    }

    public class AnaglyphFilter : Node
    {
        /// <summary>
        /// Holds two 3x3 matrices stored row by row: CoeffsL for the left frame and CoeffsR for the
        /// right. Rows give the output's red, green and blue, and columns weight the input's red,
        /// green and blue. Output channel k is the sum over both eyes of row k times that eye's
        /// pixel.
        /// </summary>
        private class ColourMixing
        {
            public float[] CoeffsL { get; set; }
            public float[] CoeffsR { get; set; }

            public ColourMixing()
            {
                CoeffsL = new float[9];
                CoeffsR = new float[9];
            }
        }

        /// <summary>
        /// Read on every Process call, so a change takes effect from the next pair of frames.
        /// </summary>
        public AnaglyphMethod Method { get; set; }

        /// <summary>
        /// The pin names registered here are the ones Process reads from and writes to, so both
        /// places must change together.
        /// </summary>
        public AnaglyphFilter(AnaglyphMethod method)
        {
            Method = method;
            AddInputPins("inL", "inR");
            AddOutputPin("out");
        }

        public override string ToString()
        {
            return string.Format("Anaglyph({0})", Method);
        }

        public override void Process()
        {
            var frameL = GetInputFrame("inL");
            var frameR = GetInputFrame("inR");

            // If either frame ends the stream, PassOnEndOfStreamFrame handles it and no image is
            // built; because || stops early, frameR is not looked at when frameL is the end frame.
            if(PassOnEndOfStreamFrame(frameL) || PassOnEndOfStreamFrame(frameR)) return;

            if (!(frameL is BitmapFrame))
                throw new FrameNotSupportedException(frameL);
            if (!(frameR is BitmapFrame))
                throw new FrameNotSupportedException(frameR);

            BitmapFrame bitmapL = frameL as BitmapFrame;
            BitmapFrame bitmapR = frameR as BitmapFrame;

            if (bitmapL.Width != bitmapR.Width || bitmapL.Height != bitmapR.Height)
                throw new Exception("Both input frames must have same size.");
            if (bitmapL.Format != bitmapR.Format)
                throw new Exception("Both input frames must have same format.");
            // The two inputs must deliver frames in lockstep; a pair that falls out of step throws
            // rather than being realigned.
            if (bitmapL.SequenceNumber != bitmapR.SequenceNumber)
                throw new Exception("Both input frames must have same sequence number.");

            // A fresh ColourMixing is built for every frame pair from the current Method.
            var mix = GetColourMixing(Method);

            BitmapFrame frame = null;
            // Only the left frame's format is tested here; the check above guarantees the right
            // frame's format is the same.
            switch (bitmapL.Format)
            {
                case PixelFormat.Grey8:
                    frame = ComputeAnaglyphGrey8(bitmapL, bitmapR, mix);
                    break;
                case PixelFormat.BGR24:
                    frame = ComputeAnaglyphBgr24(bitmapL, bitmapR, mix);
                    break;
                case PixelFormat.BGR32:
                case PixelFormat.BGRA32:
                    frame = ComputeAnaglyphBgr32(bitmapL, bitmapR, mix);
                    break;
                default:
                    throw new NotImplementedException(
                        String.Format("Bitmap format \"{0}\" is not supported. Try BGR24, BGR32 or BGRA32.", bitmapL.Format));
            }

            PushFrame("out", frame);

        }

        /// <summary>
        /// In every table each output channel draws on one eye only, with coefficients adding up to
        /// at most 1, so results stay within a byte. For True, a left pixel with red 200, green 100
        /// and blue 50 gives output red 0.299*200 + 0.587*100 + 0.114*50 = 124.2, stored as 124.
        /// Green is 0, and blue is the same weighting of the right pixel.
        /// </summary>
        private ColourMixing GetColourMixing(AnaglyphMethod method)
        {
            switch (method)
            {
                case AnaglyphMethod.True:
                    return new ColourMixing()
                        {
                            CoeffsL = new float[] { 0.299f,0.587f,0.114f, 0,0,0, 0,0,0 },
                            CoeffsR = new float[] { 0, 0, 0, 0, 0, 0, 0.299f, 0.587f, 0.114f }
                        };

                case AnaglyphMethod.Grey:
                    return new ColourMixing()
                        {
                            CoeffsL = new float[] { 0.299f, 0.587f, 0.114f, 0, 0, 0, 0, 0, 0 },
                            CoeffsR = new float[] { 0, 0, 0, 0.299f, 0.587f, 0.114f, 0.299f, 0.587f, 0.114f }
                        };

                case AnaglyphMethod.Colour:
                    return new ColourMixing()
                        {
                            CoeffsL = new float[] { 1, 0, 0, 0, 0, 0, 0, 0, 0 },
                            CoeffsR = new float[] { 0, 0, 0, 0, 1, 0, 0, 0, 1 }
                        };

                case AnaglyphMethod.HalfColour:
                    return new ColourMixing()
                        {
                            CoeffsL = new float[] { 0.299f, 0.587f, 0.114f, 0, 0, 0, 0, 0, 0 },
                            CoeffsR = new float[] { 0, 0, 0, 0, 1, 0, 0, 0, 1 }
                        };

                default:
                    throw new Exception("Unknown anaglyph method.");
            }
        }

        /// <summary>
        /// Grey8 input has one byte per pixel, so each matrix row collapses to the sum of its three
        /// coefficients times the grey value. The output is a new BGR24 frame whose stride comes
        /// from frame.Stride, not from the inputs. With True and a left grey of 100, red =
        /// (0.299+0.587+0.114)*100 = 100, green is 0, and blue equals the right grey value.
        /// </summary>
        private unsafe BitmapFrame ComputeAnaglyphGrey8(BitmapFrame bitmapL, BitmapFrame bitmapR, ColourMixing mix)
        {
            var frame = new BitmapFrame(bitmapL.Width, bitmapL.Height, PixelFormat.BGR24)
                {
                    SequenceNumber = bitmapL.SequenceNumber
                };

            fixed (byte* pL = bitmapL.Data, pR = bitmapR.Data, p = frame.Data)
            {
                for (int y = 0; y < frame.Height; y++)
                {
                    // Each image is indexed with its own stride, since Process compares width and
                    // height but not stride.
                    int rowStartL = y * bitmapL.Stride;
                    int rowStartR = y * bitmapR.Stride;
                    int rowStart = y * frame.Stride;
                    for (int x = 0; x < frame.Width; x++)
                    {
                        float GL = pL[rowStartL + x];
                        float GR = pR[rowStartR + x];
                        // Bytes are written in B, G, R order, so offset 2 gets the red row, offset
                        // 1 green and offset 0 blue; the byte cast drops the fraction.
                        p[rowStart + 3 * x + 2] = (byte)((
                                                             mix.CoeffsL[0] +
                                                             mix.CoeffsL[1] +
                                                             mix.CoeffsL[2]
                                                         ) * GL + (
                                                             mix.CoeffsR[0] +
                                                             mix.CoeffsR[1] +
                                                             mix.CoeffsR[2]
                                                         ) * GR);
                        p[rowStart + 3 * x + 1] = (byte)((
                                                             mix.CoeffsL[3] +
                                                             mix.CoeffsL[4] +
                                                             mix.CoeffsL[5]
                                                         ) * GL + (
                                                             mix.CoeffsR[3] +
                                                             mix.CoeffsR[4] +
                                                             mix.CoeffsR[5]
                                                         ) * GR);
                        p[rowStart + 3 * x] = (byte)((
                                                         mix.CoeffsL[6] +
                                                         mix.CoeffsL[7] +
                                                         mix.CoeffsL[8]
                                                     ) * GL + (
                                                         mix.CoeffsR[6] +
                                                         mix.CoeffsR[7] +
                                                         mix.CoeffsR[8]
                                                     ) * GR);
                    }
                }
            }

            return frame;
        }

        /// <summary>
        /// The output copies the left frame's width, stride, height and format, so both share one
        /// row layout. Input bytes are read as blue at i, green at i+1 and red at i+2, which is why
        /// column 0 of each row pairs with offset 2.
        /// </summary>
        private unsafe BitmapFrame ComputeAnaglyphBgr24(BitmapFrame bitmapL, BitmapFrame bitmapR, ColourMixing mix)
        {
            var frame = new BitmapFrame(bitmapL.Width, bitmapL.Stride, bitmapL.Height, bitmapL.Format)
                {
                    SequenceNumber = bitmapL.SequenceNumber
                };

            fixed (byte* pL = bitmapL.Data, pR = bitmapR.Data, p = frame.Data)
            {
                for (int y = 0; y < frame.Height; y++)
                {
                    int rowStartL = y * bitmapL.Stride;
                    int rowStartR = y * bitmapR.Stride;
                    int rowStart = y * frame.Stride;
                    // i counts bytes across the row, stepping 3 per pixel and stopping at 3*Width,
                    // so bytes between 3*Width and the stride are not written.
                    for (int i = 0; i < 3 * frame.Width; i += 3)
                    {
                        p[rowStart + i + 2] = (byte)(
                            mix.CoeffsL[0] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[1] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[2] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[0] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[1] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[2] * pR[rowStartR + i + 0]);
                        p[rowStart + i + 1] = (byte)(
                            mix.CoeffsL[3] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[4] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[5] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[3] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[4] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[5] * pR[rowStartR + i + 0]);
                        p[rowStart + i + 0] = (byte)(
                            mix.CoeffsL[6] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[7] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[8] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[6] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[7] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[8] * pR[rowStartR + i + 0]);
                    }
                }
            }

            return frame;
        }

        /// <summary>
        /// Same mixing as the BGR24 path with a 4-byte step. BGR32 and BGRA32 share it, and the
        /// fourth output byte is set to 255 in both formats, whatever the inputs' fourth bytes
        /// held.
        /// </summary>
        private unsafe BitmapFrame ComputeAnaglyphBgr32(BitmapFrame bitmapL, BitmapFrame bitmapR, ColourMixing mix)
        {
            var frame = new BitmapFrame(bitmapL.Width, bitmapL.Stride, bitmapL.Height, bitmapL.Format)
                {
                    SequenceNumber = bitmapL.SequenceNumber
                };

            fixed (byte* pL = bitmapL.Data, pR = bitmapR.Data, p = frame.Data)
            {
                for (int y = 0; y < frame.Height; y++)
                {
                    int rowStartL = y * bitmapL.Stride;
                    int rowStartR = y * bitmapR.Stride;
                    int rowStart = y * frame.Stride;
                    for (int i = 0; i < 4 * frame.Width; i += 4)
                    {
                        p[rowStart + i + 2] = (byte)(
                            mix.CoeffsL[0] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[1] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[2] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[0] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[1] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[2] * pR[rowStartR + i + 0]);
                        p[rowStart + i + 1] = (byte)(
                            mix.CoeffsL[3] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[4] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[5] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[3] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[4] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[5] * pR[rowStartR + i + 0]);
                        p[rowStart + i + 0] = (byte)(
                            mix.CoeffsL[6] * pL[rowStartL + i + 2] +
                            mix.CoeffsL[7] * pL[rowStartL + i + 1] +
                            mix.CoeffsL[8] * pL[rowStartL + i + 0] +
                            mix.CoeffsR[6] * pR[rowStartR + i + 2] +
                            mix.CoeffsR[7] * pR[rowStartR + i + 1] +
                            mix.CoeffsR[8] * pR[rowStartR + i + 0]);
                        p[rowStart + i + 3] = 255; // opaque (BGRA32)
                    }
                }
            }

            return frame;
        }
    }
}
