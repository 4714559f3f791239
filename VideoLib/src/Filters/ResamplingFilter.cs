using System;
using System.Drawing;
using VideoLib.Frames;

namespace VideoLib.Filters
{
    public class ResamplingFilter : Node
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public ResamplingMode Mode { get; set; }

        /// <summary>
        /// If true, the image will be scaled in such a way that its aspect ratio
        /// is preserved, i.e. the width will be fixed and the height chosen accordingly.
        /// </summary>
        public bool PreserveAspectRatio { get; set; }

        public ResamplingFilter(int targetWidth, int targetHeight)
        {
            this.Mode = ResamplingMode.Bilinear;

            this.Width = targetWidth;
            this.Height = targetHeight;

            this.PreserveAspectRatio = true;

            this.AddInputPin("in");
            this.AddOutputPin("out");
        }

        public ResamplingFilter(Size targetSize)
            : this(targetSize.Width, targetSize.Height)
        {
        }

        public override void Process()
        {
            var inputFrame = GetInputFrame("in");
            if (this.PassOnEndOfStreamFrame(inputFrame)) return;
            var bitmapFrame = CastFrameTo<BitmapFrame>(inputFrame);

            if (Width == bitmapFrame.Width && Height == bitmapFrame.Height)
            {
                // Pass on frame without change if sizes are equal
                this.PushFrame("out", bitmapFrame.Clone());
                return;
            }

            BitmapFrame outputFrame = BuiltInResampling(bitmapFrame);
            PushFrame("out", outputFrame);
        }

        private BitmapFrame BuiltInResampling(BitmapFrame inputFrame)
        {
            Bitmap inputBmp = inputFrame.Bitmap;

            // Determine target size
            int targetWidth = Width;
            int targetHeight = Height;
            if (PreserveAspectRatio)
            {
                targetWidth = Width; // Width is always used
                targetHeight = (int)(0.5 + 1.0 * inputBmp.Height / inputBmp.Width * targetWidth); // compute Height based on Width
                if (targetHeight > Height)
                {
                    // If Height is exceeded, recompute both values
                    targetHeight = Height;
                    targetWidth = (int)(0.5 + 1.0 * inputBmp.Width / inputBmp.Height * targetHeight);
                }
            }

            if (inputBmp.Width == targetWidth && inputBmp.Height == targetHeight)
            {
                return inputFrame.Clone() as BitmapFrame; // no work to do, return a clone
            }
            else
            {
                // Prepare target image
                Bitmap resampledBitmap = new Bitmap(targetWidth, targetHeight, inputBmp.PixelFormat);
                Graphics graph = Graphics.FromImage(resampledBitmap);
                switch (Mode)
                {
                    case ResamplingMode.NearestNeighbour:
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        break;
                    case ResamplingMode.Bilinear:
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                        break;
                    case ResamplingMode.Bicubic:
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        break;
                    default:
                        throw new Exception(string.Format("Unsupported interpolation mode \"{0}\".", this.Mode));
                }

                // Check whether upscaling or downscaling is performed and use pixel centres
                // as references accordingly.
                if (targetWidth < inputBmp.Width || targetHeight < inputBmp.Height)
                {
                    // Downscaling.
                    graph.DrawImage(inputBmp,
                                    new RectangleF(-0.5f, -0.5f, targetWidth + 1, targetHeight + 1),
                                    new RectangleF(0, 0, inputBmp.Width, inputBmp.Height),
                                    GraphicsUnit.Pixel);
                }
                else
                {
                    // Upscaling.
                    graph.DrawImage(inputBmp,
                                    new RectangleF(0, 0, targetWidth, targetHeight),
                                    new RectangleF(-0.5f, -0.5f, inputBmp.Width, inputBmp.Height),
                                    GraphicsUnit.Pixel);
                }

                graph.Dispose();

                // Build target frame
                return new BitmapFrame(resampledBitmap) { SequenceNumber = inputFrame.SequenceNumber };
            }
        }
    }
}
