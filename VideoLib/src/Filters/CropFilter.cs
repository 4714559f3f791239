using System;
using System.Drawing;
using VideoLib.Frames;

namespace VideoLib.Filters
{
    public class CropFilter : Node
    {
        public CropFilter()
        {
            AddInputPin("in");
            AddOutputPin("out");
        }

        public override void Process()
        {
            Frame inFrame = GetInputFrame("in");

            if (PassOnEndOfStreamFrame(inFrame))
                return;

            // We need a BitmapFrame for the crop filter.
            BitmapFrame inImage = this.CastFrameTo<BitmapFrame>(inFrame);

            Rectangle rectangle = CalculateCropRectangle(inImage.Width, inImage.Height);

            BitmapFrame outFrame = CropFilter.Apply(inImage, rectangle);
            PushFrame(outFrame);
        }

        private Rectangle CalculateCropRectangle(int frameWidth, int frameHeight)
        {
            Rectangle result = new Rectangle(0, 0, frameWidth, frameHeight);

            if (this.Size != Size.Empty)
            {
                int actualWidth = Size.Width > 0 ? Size.Width : frameWidth - Left;
                int actualHeight = Size.Height > 0 ? Size.Height : frameHeight - Top;
                result = new Rectangle(Left, Top, actualWidth, actualHeight);
            }
            else if (this.BottomRight != Point.Empty)
            {
                // Right and Bottom are coordinates; 0 stands for the image's edge, and RelRect's margins are kept as negative ones.
                Size size = new Size(Right > 0 ? Right : frameWidth + Right, Bottom > 0 ? Bottom : frameHeight + Bottom) - (Size)TopLeft;
                result = new Rectangle(TopLeft, size);
            }
            else
            {
                result = new Rectangle(TopLeft, new Size(frameWidth, frameHeight) - (Size)TopLeft);
            }
            return result;
        }

        private Point topLeft = Point.Empty;
        private Point bottomRight = Point.Empty;
        private Size size = Size.Empty;

        #region Properties

        /// <summary>
        /// The top left pixel of the desired cropping rectangle. "Right" and "Bottom" can be set explicitly
        /// or are initially the same as "Width" and "Height" (i.e. the bottom right pixel of the image).
        /// </summary>
        public Point TopLeft
        {
            get { return this.topLeft; }
            set { this.topLeft = value; }
        }

        /// <summary>
        /// The bottom right pixel of the desired cropping rectangle. Setting "BottomRight" resets "Size".
        /// </summary>
        public Point BottomRight
        {
            get { return this.bottomRight; }
            set
            {
                this.bottomRight = value;
                this.size = Size.Empty;
            }
        }

        /// <summary>
        /// The size of the desired cropping rectangle. "TopLeft" will be the fix point, i.e. if "Width" or "Height" are 0, the
        /// size of the resulting frame will be "Image.Width" or "Image.Height" (respectively) - "TopLeft".
        /// </summary>
        public Size Size
        {
            get { return this.size; }
            set
            {
                this.size = value;
                this.bottomRight = Point.Empty;
            }
        }

        /// <summary>
        /// The first x-coordinate that is included in the rectangle.
        /// </summary>
        public int Left
        {
            get { return this.topLeft.X; }
            set { TopLeft = new Point(value, this.topLeft.Y); }
        }

        /// <summary>
        /// The first y-coordinate that is included in the rectangle.
        /// </summary>
        public int Top
        {
            get { return this.topLeft.Y; }
            set { TopLeft = new Point(this.topLeft.X, value); }
        }

        /// <summary>
        /// One more than the last x-coordinate that is included in the rectangle.
        /// </summary>
        public int Right
        {
            get { return this.bottomRight.X; }
            set { BottomRight = new Point(value, this.bottomRight.Y); }
        }

        /// <summary>
        /// One more than the last y-coordinate that is included in the rectangle.
        /// </summary>
        public int Bottom
        {
            get { return this.bottomRight.Y; }
            set { BottomRight = new Point(this.bottomRight.X, value); }
        }

        /// <summary>
        /// The width of the rectangle.
        /// </summary>
        public int Width
        {
            get { return this.size.Width; }
            set { Size = new Size(value, this.size.Height); }
        }

        /// <summary>
        /// The height of the rectangle.
        /// </summary>
        public int Height
        {
            get { return this.size.Height; }
            set { Size = new Size(this.size.Width, value); }
        }

        /// <summary>
        /// Sets the cropping region by explicit values. After using this property, values retreived by the other properties will
        /// not make any sense.
        /// </summary>
        public Rectangle AbsRect
        {
            set
            {
                TopLeft = value.Location;
                Size = value.Size;
            }
        }

        /// <summary>
        /// Sets the cropping region by the following equation: Image.Width - value.Width = Right, Image.Height - value.Height = Bottom.
        /// </summary>
        public Rectangle RelRect
        {
            set
            {
                TopLeft = value.Location;
                BottomRight = new Point(-value.Width, -value.Height);
            }
        } 
        #endregion

        public static BitmapFrame Apply(BitmapFrame source, Rectangle crop)
        {
            BitmapFrame image = new BitmapFrame(crop.Width, crop.Height, source.Format);
            image.SequenceNumber = source.SequenceNumber;

            int pixelSize = PixelFormatUtils.BytesPerPixel(source.Format);

            for (int row = 0; row < image.Height; ++row)
            {
                int sourceRow = crop.Top + row;

                if (sourceRow >= 0 && sourceRow < source.Height)
                {
                    int sourceColumn = crop.Left >= 0 ? crop.Left : 0;
                    int targetColumn = crop.Left >= 0 ? 0 : -crop.Left;
                    Array.Copy(source.Data, sourceRow * source.Stride + pixelSize * sourceColumn, image.Data, row * image.Stride + pixelSize * targetColumn, pixelSize * Math.Min(source.Width - sourceColumn, crop.Width - targetColumn));
                }
            }

            return image;
        }
    }
}
