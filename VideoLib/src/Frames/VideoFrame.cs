/*
 * Abstract base for frames that carry pixel dimensions and a pixel format, checked at construction
 * and shown by ToString.
 */
using System;

namespace VideoLib.Frames
{
    public abstract class VideoFrame : Frame
    {
        #region Construction

        /// <summary>
        /// Leaves Width and Height at 0 and Format at its default, so only the other constructor
        /// guarantees positive sizes.
        /// </summary>
        public VideoFrame()
        {
        }

        public VideoFrame(int width, int height, PixelFormat format)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width", "Frame width must be positive.");
            }
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height", "Frame height must be positive.");
            }
            this.Width = width;
            this.Height = height;
            this.Format = format;
        }

        #endregion

        #region Public Properties

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public PixelFormat Format { get; protected set; }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Gives the runtime type name followed by size and format, e.g. "... (640x480,
            // Grey8)".
            return string.Format("{0} ({1}x{2}, {3})", GetType().Name, Width, Height, Format);
        }

        #endregion
    }
}
