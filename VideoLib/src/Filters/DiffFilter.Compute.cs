/*
 * Subtracts two frames of equal size and format component by component. Each difference is divided
 * by the format's maximum, scaled, offset and clamped to 0..1, then rescaled and written into a
 * new frame stamped with in0's sequence number.
 */
using System.Collections.Generic;
using VideoLib.Frames;

namespace VideoLib.Filters
{
    public partial class DiffFilter
    {
        /// <summary>
        /// (in0 - in1) * scale + offset per component, in normalised units of the input type, clamped.
        /// </summary>
        private BitmapFrame ComputeDiff(BitmapFrame in0, BitmapFrame in1, float offset, float scale)
        {
            // The size and format check lets the same byte index address the matching component in
            // both frames.
            AssertFrameProperties(new Dictionary<string, BitmapFrame> { { "in0", in0 }, { "in1", in1 } }, FrameProps.Size | FrameProps.Format);
            var diff = new BitmapFrame(in0.Width, in0.Height, in0.Format) { SequenceNumber = in0.SequenceNumber };
            int bytes = in0.Format.BytesPerComponent();
            int rowComponents = in0.Width * in0.Format.ComponentsPerPixel();
            double max = in0.Format.MaxValue();
            for (int y = 0; y < in0.Height; y++)
            {
                for (int c = 0; c < rowComponents; c++)
                {
                    int i = y * in0.Stride + c * bytes;
                    double value = (ConvertFilter.ReadComponent(in0.Data, i, in0.Format) - ConvertFilter.ReadComponent(in1.Data, i, in1.Format)) / max * scale + offset;
                    // For example, Grey8 values 100 and 200 with scale 1 and offset 0.5 give
                    // −0.392 + 0.5 = 0.108, which is written as 28. With offset 0, a negative
                    // difference clamps to 0.
                    value = System.Math.Min(System.Math.Max(value, 0), 1);
                    ConvertFilter.WriteComponent(diff.Data, y * diff.Stride + c * bytes, diff.Format, value * max);
                }
            }
            return diff;
        }
    }
}
