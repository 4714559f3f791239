using System;
using LibAvWrap;
using System.Drawing;
using VideoLib.Frames;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace VideoLib.LibAv {
    [FlagsAttribute()]
    public enum ResamplingMode {
        NearestNeighbour = 0x10,
        Bilinear = 0x2,
        Bicubic = 0x4,
        FastBilinear = 0x1,
        X = 0x8,
        Area = 0x20,
        Bicublin = 0x40,
        Gauss = 0x80,
        Sinc = 0x100,
        Spline = 0x400,
        Lanczos = 0x200,
    }

    public class LibAvConvert : Node {

        /// <summary>
        /// Gets or sets the output format.
        /// </summary>
        /// <value>The out format, or Unknown if the input format should be kept.</value>
        public PixelFormat OutFormat { get; set; }

        /// <summary>
        /// Set to 0 if input width should be kept.
        /// </summary>
        /// <value>The width.</value>
        public int Width { get; set; }

        /// <summary>
        /// Set to 0 if input height should be kept.
        /// </summary>
        /// <value>The height.</value>
        public int Height { get; set; }

        /// <summary>
        /// Sets target Width and Height at once.
        /// </summary>
        /// <value>The size.</value>
        public Size Size { set { Width = value.Width; Height = value.Height; } }

        /// <summary>
        /// Gets or sets the resampling mode.
        /// </summary>
        /// <value>The mode.</value>
        public ResamplingMode Mode { get; set; }

        /// <summary>
        /// Preserve the input aspect ratio when computing output width and height if one of the input dimension is set to 0.
        /// </summary>
        /// <value><c>true</c> if check ratio; otherwise, <c>false</c>.</value>
        public bool PreserveAspectRatio { get; set; }

        public override string Name {
            get {
                if (OutFormat != PixelFormat.Unknown) {
                    if (Width == 0 && Height == 0) {
                        return string.Format("{0}({1})", base.Name, OutFormat);
                    } else {
                        return string.Format("{0}({1}x{2}, {3})", base.Name, Width, Height, OutFormat);
                    }
                }

                if (Width == 0 && Height == 0) {
                    return string.Format("{0}(???)", base.Name);
                } else {
                    return string.Format("{0}({1}x{2})", base.Name, Width, Height);
                }
            }
        }

        public LibAvConvert () {
            AddInputPin ("in");
            AddOutputPin ("out");
            OutFormat = PixelFormat.Unknown;
            Mode = ResamplingMode.FastBilinear;
            PreserveAspectRatio = true;
        }

        public LibAvConvert (Size targetSize) : this() {
            Size = targetSize;
        }

        public LibAvConvert (PixelFormat targetFormat) : this() {
            OutFormat = targetFormat;
        }

        public override void Process () {
            var inputFrame = GetInputFrame ("in");
            if (PassOnEndOfStreamFrame(inputFrame))
            {
                return;
            }

            var inBitmapFrame = CastFrameTo<BitmapFrame> (inputFrame);

            var srcFormat = inBitmapFrame.Format.ToLibAvPixelFormat();
            var dstFormat = OutFormat.ToLibAvPixelFormat();
            if (OutFormat == PixelFormat.Unknown) {
                dstFormat = srcFormat;
            }

            if (srcFormat == LibAvWrap.PixelFormat.Unknown || dstFormat == LibAvWrap.PixelFormat.Unknown) {
                throw new NotImplementedException();
            }

            // Compute output frame size
            int targetWidth, targetHeight;
            ComputeTargetSize (inBitmapFrame, out targetWidth, out targetHeight);

            BitmapFrame outBitmapFrame = null;
            if (inBitmapFrame.Width == targetWidth && inBitmapFrame.Height == targetHeight) {
                if (srcFormat == dstFormat) {
                    outBitmapFrame = inBitmapFrame;
                } else {
                    outBitmapFrame = ConvertFrameFormat(inBitmapFrame, srcFormat, dstFormat);
                }
            } else {
                outBitmapFrame = ScaleFrame(inBitmapFrame, srcFormat, dstFormat, targetWidth, targetHeight);
            }

            outBitmapFrame.SequenceNumber = inBitmapFrame.SequenceNumber;
            PushFrame ("out", outBitmapFrame);
        }

        /// <summary>
        /// Computes the target size based on Width, Height and PreserveAspectRatio.
        /// </summary>
        /// <param name="bitmapFrame">Bitmap frame.</param>
        /// <param name="targetWidth">Target width.</param>
        /// <param name="targetHeight">Target height.</param>
        void ComputeTargetSize (BitmapFrame bitmapFrame, out int targetWidth, out int targetHeight) {
            targetWidth = Width != 0 ? Width : bitmapFrame.Width;
            targetHeight = Height != 0 ? Height : bitmapFrame.Height;

            if (PreserveAspectRatio) {
                if (bitmapFrame.Width * targetHeight >= targetWidth * bitmapFrame.Height ) {
                    targetHeight = (int)(0.5 + ((float)bitmapFrame.Height / bitmapFrame.Width) * targetWidth);
                } else {
                    targetWidth = (int)(0.5 + ((float)bitmapFrame.Width / bitmapFrame.Height) * targetHeight);
                }
            }
        }

        static BitmapFrame ConvertFrameFormat (BitmapFrame bitmapFrame, LibAvWrap.PixelFormat srcFormat, LibAvWrap.PixelFormat dstFormat) {
            var srcLibAvFrame = bitmapFrame.ToLibAvFrame ();
            var dstLibAvFrame = new LibAvFrame (dstFormat, bitmapFrame.Width, bitmapFrame.Height);

            srcLibAvFrame.ConvertTo (dstLibAvFrame);

            var returnedBitmapFrame = dstLibAvFrame.ToBitmapFrame ();
            dstLibAvFrame.Dispose ();
            srcLibAvFrame.Dispose ();

            return returnedBitmapFrame;
        }

        /// <summary>
        /// Scales a frame
        /// </summary>
        /// <returns>The frame.</returns>
        /// <param name="bitmapFrame">Bitmap frame.</param>
        /// <param name="srcFormat">Source format.</param>
        /// <param name="dstFormat">Frame format.</param>
        /// <param name="targetWidth">Target width.</param>
        /// <param name="targetHeight">Target height.</param>
        BitmapFrame ScaleFrame (BitmapFrame bitmapFrame, LibAvWrap.PixelFormat srcFormat, LibAvWrap.PixelFormat dstFormat, int targetWidth, int targetHeight) {
            var srcLibAvFrame = bitmapFrame.ToLibAvFrame ();
            var dstLibAvFrame = new LibAvFrame (dstFormat, targetWidth, targetHeight);

            LibAvFrame.Scale (srcLibAvFrame, dstLibAvFrame, (SwsFlags)Mode);

            var returnedBitmapFrame = dstLibAvFrame.ToBitmapFrame ();
            dstLibAvFrame.Dispose ();
            srcLibAvFrame.Dispose ();

            return returnedBitmapFrame;
        }
    }
}
