/*
 * Converts each float-format bitmap frame arriving on the "in" pin into an 8-bit grey frame,
 * multiplying every pixel by ScaleFactor, rounding it and clamping it to 0..255. A frame for which
 * PassOnEndOfStreamFrame returns true ends the call early, and any other frame that is not in the
 * Float format raises FrameNotSupportedException.
 */
using System;
using System.Linq;

using VideoLib.Frames;

namespace VideoLib.Filters
{
    public class FloatToGreyNode : Node
    {
        /// <summary>
        /// The output will be multiplied by this factor.
        /// </summary>
        public float ScaleFactor { get; set; }

        public FloatToGreyNode()
        {
            this.ScaleFactor = 1;

            this.AddInputPin("in");
            this.AddOutputPin("out");
        }

        public override void Process()
        {
            Frame inputFrame = this.GetInputFrame("in");
            if (this.PassOnEndOfStreamFrame(inputFrame)) return;
            BitmapFrame floatFrame = CastFrameTo<BitmapFrame>(inputFrame);

            if (floatFrame.Format != PixelFormat.Float) {
                throw new FrameNotSupportedException(floatFrame);
            }

            // The grey frame keeps the input's size and sequence number, so downstream nodes can
            // match it to its source frame.
            var grayFrame = new BitmapFrame(floatFrame.Width, floatFrame.Height, PixelFormat.Grey8) { SequenceNumber = floatFrame.SequenceNumber };

            unsafe
            {
                // Pinning both byte arrays keeps them from moving while raw pointers into them are
                // in use.
                fixed(byte *floatBytes = floatFrame.Data, grayData = grayFrame.Data){
                    // The float frame's bytes are read as 32-bit floats, one per pixel.
                    float* floatData = (float*)floatBytes;
                    for (int y = 0; y < floatFrame.Height; y++)
                    {
                        for (int x = 0; x < floatFrame.Width; x++)
                        {
                            // The grey row starts at y * Stride but the float row at y * Width.
                            // Adding .5 before the byte cast rounds halves up: with scale 1, 100.6
                            // gives 101, -3 gives 0 and 300 gives 255.
                            grayData[y * grayFrame.Stride + x] =
                                                    (byte)
                                                    Math.Max(0.0f,
                                                     Math.Min(255.0f,
                                                        .5f + this.ScaleFactor * floatData[y * floatFrame.Width + x]
                                                     )
                                                    );
                        }
                    }
                }

                this.PushFrame(grayFrame);
            }
        }
    }
}
