using System;
using System.Linq;
namespace VideoLib.Frames
{
    /// <summary>
    /// This class abstracts the basic operations needed on frames where data is stored as a bitmap held in managed memory. 
    /// 
    /// Allows easy conversion to and from .Net Bitmaps.
    /// </summary>
    public class BitmapFrame : VideoFrame, IDisposable
    {
        /// <summary>
        /// Gets or sets the stride of the image data, in bytes. If negative, the image is upside-down. 
        /// </summary>
        public int Stride { get; protected set; }

        /// <summary>
        /// Gets or sets a managed array holding the image data.
        /// </summary>
        public byte[] Data { get; protected set; }

        /// <summary>
        /// Controls where this frame's memory came from. This is a static so it applies 
        /// to all new BitmapFrames created. This is done for simplicity.
        /// 
        /// Obviously, this may cause problems if data is moving between processes requiring
        /// different Allocators. In general, it is discouraged to manually instantiate
        /// buffer frames, use the frame pool to handle this internally.
        /// </summary>
        public static VideoLib.Utils.MemoryAllocator Allocator { get; set; }

        static BitmapFrame()
        {
            Allocator = new Utils.BuiltinAllocator();
        }

        private VideoLib.Utils.MemoryAllocator AllocatorUsed { get; set; }

        /// <summary>
        /// Creates a new BitmapFrame.
        /// </summary>
        /// <param name="width">The width of the frame, in pixels.</param>
        /// <param name="height">The height of the frame, in pixels.</param>
        /// <param name="format">The pixel format.</param>
        public BitmapFrame(int width, int height, PixelFormat format)
            : base(width, height, format)
        {
            // Choose minimal stride aligned on 4-byte boundary.
            // 24-bit image is the worst case, since 24bpp*width can be a non-multiple of 4.
            int minscanlen = width * Frames.PixelFormatUtils.BytesPerPixel(format);
            Stride = (minscanlen + 3) & ~0x3;
            
            AllocatorUsed = Allocator;
            Data = AllocatorUsed.AllocArray(Stride * Height);
        }

        /// <summary>
        /// Creates a new BitmapFrame with user-specified stride.
        /// </summary>
        /// <param name="width">The width of the frame, in pixels.</param>
        /// <param name="height">The height of the frame, in pixels.</param>
        /// <param name="format">The pixel format.</param>
        /// <param name="stride">The stride of the new frame, in bytes.</param>
        public BitmapFrame(int width, int stride, int height, PixelFormat format)
            : base(width, height, format)
        {
            // Stride must be 4-aligned.
            int minscanlen = width * Frames.PixelFormatUtils.BytesPerPixel(format);
            minscanlen = (minscanlen + 3) & ~0x3;

            if (stride < minscanlen)
            {
                throw new ArgumentException(
                    String.Format("Invalid stride (stride={0}, width={1}, format={2}). Must be at least {3}.",
                        stride, width, format, minscanlen),
                    "stride");
            }

            Stride = stride;

            AllocatorUsed = Allocator;
            Data = AllocatorUsed.AllocArray(Stride * Height);
        }

        /// <summary>
        /// Creates a new BitmapFrame from unmanaged memory.
        /// </summary>
        /// <param name="scan0">A poitner to the beginning of the scan (can be before or after the first pixel!)</param>
        /// <param name="width">The width of the new frame, in pixels.</param>
        /// <param name="height">The height of the new frame, in pixels.</param>
        /// <param name="stride">The stride of the new frame, in bytes.</param>
        /// <param name="format">The pixel format used for the new frame.</param>
        public BitmapFrame(IntPtr scan0, int width, int stride, int height, PixelFormat format)
            : this(width, stride, height, format)
        {
            // Delegate construction to the other overload;
            // Copy the first Stride * Height bytes from unmanaged memory.
            System.Runtime.InteropServices.Marshal.Copy(scan0, this.Data, 0, this.Stride * this.Height);
        }

        /// <summary>
        /// Allocates a new frame that is of the identical type and has the identical size.
        /// This method is a bit of a hack...  it is meant to avoid requiring the client
        /// to keep track of the specific type of frame being created.  It's very likely
        /// this method should be moved to Frame or left out altogether.
        /// </summary>
        /// <param name="other">A frame to match.</param>
        /// <returns>A new, compatible, dynamically allocated BitmapFrame.</returns>
        public static BitmapFrame CreateToMatch(BitmapFrame other)
        {
            return new BitmapFrame(other.Width, other.Stride, other.Height, other.Format)
            {
                SequenceNumber = other.SequenceNumber
            };
        }

        /// <summary>
        /// Frees the unmanaged resources used by the frame.
        /// </summary>
        public void Dispose()
        {
            // Frees once: a second call (or the finalizer after a call) finds no data.
            if (this.Data == null)
                return;
            this.AllocatorUsed.FreeArray(this.Data);
            this.Data = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor for the BitmapFrame.
        /// </summary>
        ~BitmapFrame()
        {
            // Free the unmanaged .Net Framework resources.
            this.Dispose();
        }

        /// <summary>
        /// Creates a new BitmapFrame from a System.Drawing.Bitmap. Commonly used with image devices.
        /// </summary>
        /// <param name="bitmap">The bitmap to convert to a BitmapFrame.</param>
        public BitmapFrame(System.Drawing.Bitmap bitmap)
        {
            this.FromBitmap(bitmap);
        }

        /// <summary>
        /// Sets the frame's width and height, pixel format, and data from a System.Drawing.Bitmap.
        /// 
        /// PixelFormat.Format8bppIndexed requires the input bitmap to have a grayscale palette
        /// (i.e. Palette.Entries[i] == Color.FromArgb(i,i,i))
        /// </summary>
        /// <param name="bitmap">The new bitmap to set this frame's data to.</param>
        protected virtual void FromBitmap(System.Drawing.Bitmap bitmap)
        {
            System.Drawing.Bitmap ownbitmap = bitmap;

            // Interpret bitmap format - if unknown, re-render to a 24bpp bitmap.
            if (Frames.PixelFormatUtils.VideoLibPixelFormat(bitmap) == PixelFormat.Unknown)
            {
                ownbitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(ownbitmap))
                {
                    gr.DrawImageUnscaled(bitmap, 0, 0);
                }
            }

            Width = ownbitmap.Width;
            Height = ownbitmap.Height;
            Format = Frames.PixelFormatUtils.VideoLibPixelFormat(ownbitmap);

            System.Drawing.Imaging.BitmapData bmpData = new System.Drawing.Imaging.BitmapData();
            ownbitmap.LockBits(new System.Drawing.Rectangle(0, 0, ownbitmap.Width, ownbitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, ownbitmap.PixelFormat, bmpData);

            Stride = bmpData.Stride;

            this.AllocatorUsed = Allocator;
            Data = this.AllocatorUsed.AllocArray(Stride * Height);

            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, this.Data, 0, Stride * Height);

            ownbitmap.UnlockBits(bmpData);

            if (Frames.PixelFormatUtils.VideoLibPixelFormat(bitmap) == PixelFormat.Unknown)
            {
                // If this isn't disposed, we leak file descriptors. Annoying, and difficult to debug (does Dispose() get called at stop?)
                ownbitmap.Dispose();
            }
        }

        /// <summary>
        /// Fills a System.Drawing.Bitmap with image contents and properties of this frame.
        /// 
        /// Creates a new bitmap when bitmap==null or an incompatible bitmap is passed
        /// (not of same w/h/pixelformat).
        /// </summary>
        /// <param name="bitmap">The bitmap to (create and) fill with data from this frame.</param>
        public virtual void FillBitmap(ref System.Drawing.Bitmap bitmap)
        {
            BitmapFrame self = this;

            System.Drawing.Imaging.PixelFormat imgPf =
                Frames.PixelFormatUtils.ToImagingPixelFormat(self.Format);

            // If imgPf is unknown, we need to convert the format.
            if (imgPf == System.Drawing.Imaging.PixelFormat.Undefined)
            {
                self = VideoLib.Filters.ConvertFilter.ConvertFormat(self,
                    self.Format & ~PixelFormat.TypeMask | PixelFormat.Byte);

                imgPf = Frames.PixelFormatUtils.ToImagingPixelFormat(self.Format);
            }

            // If it's still unknown, bail.
            if (imgPf == System.Drawing.Imaging.PixelFormat.Undefined)
            {
                throw new NotSupportedException("Pixel format " + this.Format + " cannot be converted to a Bitmap.");
            }

            if (bitmap == null || bitmap.Width != Width || bitmap.Height != Height || bitmap.PixelFormat != imgPf)
            {
                bitmap = new System.Drawing.Bitmap(Width, Height, imgPf);
            }

            System.Drawing.Imaging.BitmapData bmpData = new System.Drawing.Imaging.BitmapData();
            bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat, bmpData);

            if (self.Stride == bmpData.Stride)
            {
                System.Runtime.InteropServices.Marshal.Copy(self.Data, 0, bmpData.Scan0, bmpData.Stride * bitmap.Height);
            }
            else
            {
                // Strides differ; it's not a straightforward expression to write. Use row-by-row
                // copy to be safe.

                for (int i = 0; i < bitmap.Height; i++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(self.Data, i * self.Stride,
                        new IntPtr(bmpData.Scan0.ToInt64() + i * bmpData.Stride), Math.Min(self.Stride, bmpData.Stride));
                }
            }

            bitmap.UnlockBits(bmpData);

            if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
               System.Drawing.Imaging.ColorPalette cp = bitmap.Palette;
               for (int i = 0; i < 256; i++)
               {
                   cp.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
               }

               bitmap.Palette = cp;
            }
        }

        /// <summary>
        /// A convenience property that emulates the behavior of previous versions of BitmapFrame
        /// (set sets Data and (width, height, format) at once, get sets a new Bitmap)
        /// 
        /// Use the FillBitmap method directly if the Bitmap space is to be reused. It is also
        /// wasteful to use the getter if the image needs to be used again...  You should copy the 
        /// returned bitmap, since any changes here will not necessarily reflect in this frame.
        /// </summary>
        public System.Drawing.Bitmap Bitmap
        {
            get
            {
                System.Drawing.Bitmap bmp = null;
                this.FillBitmap(ref bmp);
                return bmp;
            }
            protected set
            {
                this.FromBitmap(value);
            }
        }

        protected System.Drawing.Imaging.PixelFormat ImagingPixelFormat
        {
            get
            {
                return Frames.PixelFormatUtils.ToImagingPixelFormat(Format);
            }
        }

        [Obsolete()]
        protected System.Drawing.Imaging.PixelFormat PixelFormatOrBGR24
        {
            get
            {
                if (ImagingPixelFormat == System.Drawing.Imaging.PixelFormat.Undefined)
                {
                    return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                else
                {
                    return ImagingPixelFormat;
                }
            }
        }

        /// <summary>
        /// Returns general debugging information on the BitmapFrame.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return
                String.Format("BitmapFrame #{0} ({1}, {2}x{3})",
                    SequenceNumber, Format, Width, Height);
        }

        public sealed override void copyTo(ref Frame newFrame)
        {
            // Allocate a new BitmapFrame if none was given.
            if (newFrame == null)
            {
                newFrame = new BitmapFrame(Width, Stride, Height, Format);
            }

            // The copy is a BitmapFrame of the same format and size; its stride may differ.
            BitmapFrame target = newFrame as BitmapFrame;
            if (target == null || target.Format != Format || target.Width != Width || target.Height != Height)
            {
                throw new ArgumentException(
                    "Cannot duplicate to a frame of a different type, format or size.");
            }

            // Copy image data row by row:
            for (int row = 0; row < Height; row++)
                Array.Copy(Data, row * Stride, target.Data, row * target.Stride, Math.Min(Stride, target.Stride));
            newFrame.SequenceNumber = SequenceNumber;
        }
    }
}
