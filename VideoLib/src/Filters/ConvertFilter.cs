/*
 * Converts bitmap frames from one pixel format to another, with an optional scale factor and
 * offset applied to the values. Process reads the "in" frame, forwards end-of-stream frames, casts
 * the frame to BitmapFrame and passes the node's properties to the static ConvertFormat.
 * ConvertFormat first resolves an Unknown target or a datatype-only target against the input
 * format. It then returns the input as it is, takes the BGR24-to-Grey8 path, or calls
 * ConvertDatatype for same-layout or grey-to-colour targets, and throws for anything else.
 */
using System;
using VideoLib.Frames;

namespace VideoLib.Filters
{
    public partial class ConvertFilter : Node
    {
        public PixelFormat OutFormat { get; set; }
        public bool Clamp { get; set; }
        public float ScaleFactor { get; set; }
        public float Offset { get; set; }

        public ConvertFilter()
        {
            // Unknown is resolved per frame to the input's format, so a default-constructed filter
            // converts nothing unless scale or offset differ from 1 and 0.
            OutFormat = PixelFormat.Unknown;
            // A scale of 1 with an offset of 0 is the identity pair, the only case in which
            // ConvertFormat can return the input or use the greyscale shortcut.
            ScaleFactor = 1.0f;
            Offset = 0.0f;
            Clamp = true;
            AddInputPin("in");
            AddOutputPin("out");
        }

        public ConvertFilter(PixelFormat targetFormat)
            : this()
        {
            OutFormat = targetFormat;
        }

        public override void Process()
        {
            Frame inFrame = GetInputFrame("in");

            // When the helper reports an end-of-stream frame, the method returns without casting
            // or converting it.
            if (PassOnEndOfStreamFrame(inFrame))
            {
                return;
            }

            // We need a bitmap frame for conversion
            var inImage = this.CastFrameTo<BitmapFrame>(inFrame);

            // Convert image.
            var outFrame = ConvertFilter.ConvertFormat(inImage, OutFormat, ScaleFactor, Offset, Clamp);
            // The pushed frame may be the very input instance when no conversion was needed.
            PushFrame(outFrame);
        }

        public static BitmapFrame ConvertFormat(BitmapFrame inputFrame, PixelFormat outputFormat, float scaleFactor, float offset, bool clamp)
        {
            // Some sanity checks.
            PixelFormat inputFormat = inputFrame.Format;

            // Unknown takes the input's format, so with identity scale and offset the input frame
            // itself comes back.
            if (outputFormat == PixelFormat.Unknown)
                outputFormat = inputFormat;

            // A value holding only TypeMask bits names just a datatype, so the input's layout bits
            // are added to it.
            if ((outputFormat & PixelFormat.TypeMask) == outputFormat)
                outputFormat |= (inputFormat & ~PixelFormat.TypeMask);  // only datatype set => use existing layout

            // Identical pixel format => return source.
            if (scaleFactor == 1 && offset == 0)
            {
                // The same object is returned, not a copy, so the output shares its pixel buffer
                // with the input.
                if (outputFormat == inputFormat)
                    return inputFrame;

                // Special case greyscaling
                if (inputFormat == PixelFormat.BGR24 && outputFormat == PixelFormat.Grey8)
                    return ConvertBGR24ToGrey8(inputFrame);
            }

            // If pixel format is only different in datatype, we can have a more efficient conversion.
            if ((inputFormat & ~PixelFormat.TypeMask & ~PixelFormat.Alpha) == (outputFormat & ~PixelFormat.TypeMask & ~PixelFormat.Alpha))
                return ConvertDatatype(inputFrame, outputFormat, scaleFactor, offset, clamp);

            // Grey expands to colour: grey to B, G and R, alpha to full.
            if ((inputFormat & PixelFormat.Grey) != 0 && (outputFormat & (PixelFormat.ThreeColours | PixelFormat.FourColours)) != 0)
                return ConvertDatatype(inputFrame, outputFormat, scaleFactor, offset, clamp);

            // Reached for every pair the checks above reject, for example a colour-to-grey change
            // with a non-identity scale or offset.
            throw new NotImplementedException(string.Format("Conversion from {0} to {1} not implemented (scale={2}; offset={3}).", inputFormat, outputFormat, scaleFactor, offset));
        }

        public static BitmapFrame ConvertFormat(BitmapFrame inputFrame, PixelFormat outputFormat)
        {
            // Identity scale and offset, with clamping on.
            return ConvertFormat(inputFrame, outputFormat, 1.0f, 0.0f, true);
        }

        private static float clamp(float value, float min, float max)
        {
            if (value < min) return min;

            if (value > max) return max;

            return value;
        }

        /// <summary>
        /// For ScaleFactor 2, Offset -0.5 and Clamp true, with no datatype bits in OutFormat, this
        /// gives "Name(2x-0.5, clamp)".
        /// </summary>
        public override string ToString()
        {
            var dataType = this.OutFormat.GetDataType();
            string scale = "";
            // A scale of 1 is left out, so the text then starts with "x", as in "x+0".
            if (this.ScaleFactor != 1.0f)
            {
                scale = this.ScaleFactor.ToString();
            }
            string offset = "";
            // These two tests cover negative and non-negative offsets, so an offset of 0 prints as
            // "+0".
            if (this.Offset < 0f)
            {
                offset = "-" + Math.Abs(this.Offset);
            }
            if (this.Offset >= 0f)
            {
                offset = "+" + Math.Abs(this.Offset);
            }
            // When OutFormat has no datatype bits, the datatype field is left out of the text.
            if (dataType == 0)
                return string.Format("{0}({1}x{2}, {3})", this.Name, scale, offset, this.Clamp ? "clamp" : "wrap");
            return string.Format("{0}({1}, {2}x{3}, {4})", this.Name, this.OutFormat.GetDataType(), scale, offset, this.Clamp ? "clamp" : "wrap");
        }
    }
}
