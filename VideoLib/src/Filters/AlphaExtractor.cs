/*
 * Filter node that copies the alpha channel of each BGRA32 bitmap frame into a new Grey8 frame.
 * Process pulls a frame from "in", passes end-of-stream frames straight on, and pushes the grey
 * frame to "out".
 */
using VideoLib.Frames;
using VideoLib.Parameters;

namespace VideoLib.Filters
{
    public class AlphaExtractor : Node
    {
        public AlphaExtractor()
        {
            AddInputPin("in");
            AddOutputPin("out");
        }

        public override void Process()
        {
            Frame inputFrame = GetInputFrame("in");
            // An end-of-stream frame is forwarded by the helper and processing stops here, so it
            // is never cast to a bitmap.
            if (PassOnEndOfStreamFrame(inputFrame))
            {
                return;
            }

            BitmapFrame bitmapFrame = CastFrameTo<BitmapFrame>(inputFrame);
            BitmapFrame outputFrame = ExtractAlpha(bitmapFrame);

            PushFrame(outputFrame);
        }

        private unsafe BitmapFrame ExtractAlpha(BitmapFrame inputFrame)
        {
            AssertPixelFormat(inputFrame, PixelFormat.BGRA32);

            BitmapFrame outputFrame = new BitmapFrame(inputFrame.Width, inputFrame.Height, PixelFormat.Grey8);
            // The copied sequence number keeps the new frame in its source frame's place in the
            // stream.
            outputFrame.SequenceNumber = inputFrame.SequenceNumber;

            fixed (byte* srcPtr = inputFrame.Data,
                   dstPtr = outputFrame.Data)
            {
                for (int y = 0; y < outputFrame.Height; y++)
                {
                    // Rows are addressed by each frame's own stride, since input pixels take four
                    // bytes and output pixels one.
                    int inputOfs = y * inputFrame.Stride;
                    int outputOfs = y * outputFrame.Stride;

                    for (int x = 0; x < outputFrame.Width; x++)
                    {
                        // Byte 3 of each B,G,R,A pixel is alpha; e.g. x = 2 reads byte inputOfs +
                        // 11.
                        dstPtr[outputOfs + x] =
                            srcPtr[inputOfs + 4 * x + 3];
                    }
                }
            }

            return outputFrame;
        }
    }
}
