/*
 * Wraps a native AVFrame from avcodec_alloc_frame. Callers can attach a buffer of their own as its
 * pixel planes, read each plane's data pointer and line size, and convert or resize pictures
 * between pixel formats with libswscale. The constructor makes this object own the frame struct,
 * FillPicStruct points the planes at an outside buffer that stays the caller's, and both
 * dispose paths free only what the object still owns. Each Scale overload builds a one-time
 * SwsContext from the sizes and formats, runs sws_scale from the source frame's planes into the
 * destination's, and then frees the context. ConvertTo and Convert are same-size calls into Scale
 * that use point sampling.
 */
namespace LibAvWrap
{
    using System;
    using System.Runtime.InteropServices;

    public class LibAvFrame : LibAvFrameBase, IDisposable
    {
        /// <summary>
        /// Size and format are kept on the managed side. Width, Height, PixelFormat, ConvertTo, the
        /// frame-only Scale overload and the Scale error message all read these fields, not the
        /// native struct.
        /// </summary>
        int width;
        int height;
        PixelFormat pixelFormat;

        /// <summary>
        /// True while this object owns the AVFrame struct. The constructor sets it, and disposal
        /// checks it to decide whether to av_free the struct.
        /// </summary>
        bool needToFree;

        /// <summary>
        /// Allocates the native frame, takes ownership of it, and reports the new frame through
        /// GlobalVariables.Implementation.IncreaseLibAvFrame.
        /// </summary>
        public unsafe LibAvFrame()
        {
            pointer = NativeMethods.avcodec_alloc_frame();
            needToFree = true;
            GlobalVariables.Implementation.IncreaseLibAvFrame();
        }

        /// <summary>
        /// Allocates a w by h picture in fmt, owned and freed by this frame. Rows start on 4-byte
        /// boundaries, as BitmapFrame strides do.
        /// </summary>
        public unsafe LibAvFrame(PixelFormat fmt, int w, int h) : this()
        {
            int size = NativeMethods.av_image_get_buffer_size((global::PixelFormat)fmt, w, h, 4);
            LibAvUtils.ThrowIfError(size);
            byte* buf = (byte*)NativeMethods.av_malloc((UIntPtr)size);
            if (buf == null)
            {
                throw new OutOfMemoryException("Could not allocate the picture.");
            }
            NativeMethods.av_image_fill_arrays(&pointer->data0, &pointer->linesize0, buf, (global::PixelFormat)fmt, w, h, 4);
            needToFreeData = true;
            SetSizeAndFormat(fmt, w, h);
        }

        /// <summary>
        /// Uses data, a packed picture with rows stride bytes apart, as the frame's first plane.
        /// The array stays pinned until the frame is disposed.
        /// </summary>
        public unsafe LibAvFrame(byte[] data, PixelFormat fmt, int width, int stride, int height) : this()
        {
            pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            pointer->data0 = (byte*)pin.AddrOfPinnedObject();
            pointer->linesize0 = stride;
            SetSizeAndFormat(fmt, width, height);
        }

        GCHandle pin;

        unsafe void SetSizeAndFormat(PixelFormat fmt, int w, int h)
        {
            width = w;
            height = h;
            pixelFormat = fmt;
            pointer->width = w;
            pointer->height = h;
            pointer->format = (int)fmt;
        }

        /// <summary>
        /// Takes the size and format that the decoder wrote into the native frame.
        /// </summary>
        internal unsafe void ReadSizeAndFormat()
        {
            width = pointer->width;
            height = pointer->height;
            pixelFormat = (PixelFormat)pointer->format;
        }

        /// <summary>
        /// When true, disposal also frees the first plane buffer, data0, before it frees the frame
        /// struct. It starts false.
        /// </summary>
        bool needToFreeData = false;

        /// <summary>
        /// Frees the plane buffer first and the struct second, because data0 is read through the
        /// struct. Setting pointer to null makes a second call skip the struct free.
        /// </summary>
        unsafe void DisposeManaged()
        {
            if (needToFreeData)
            {
                if (pointer->data0 != null)
                {
                    NativeMethods.av_free(pointer->data0);
                }
            }
            if (needToFree)
            {
                if (pointer != null)
                {
                    NativeMethods.av_free(pointer);
                    pointer = null;
                }
            }
            if (pin.IsAllocated)
            {
                pin.Free();
            }
        }

        /// <summary>
        /// The finalizer path. It frees the same memory in the same order as DisposeManaged.
        /// </summary>
        unsafe void DisposeUnmanaged()
        {
            if (needToFreeData)
            {
                if (pointer->data0 != null)
                {
                    NativeMethods.av_free(pointer->data0);
                }
            }
            if (needToFree)
            {
                if (pointer != null)
                {
                    NativeMethods.av_free(pointer);
                    pointer = null;
                }
            }
            if (pin.IsAllocated)
            {
                pin.Free();
            }
        }

        #region Dispose

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Explicit disposal and finalization go to separate release methods, but both release
            // the same native memory.
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.DisposeUnmanaged();
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
            // Explicit disposal has already released the memory, so the finalizer must not run and
            // release it again.
            GC.SuppressFinalize(this);
        }

        ~LibAvFrame()
        {
            this.Dispose(false);
        }

        #endregion

        /// <summary>
        /// Row strides in bytes for planes 0 to 3, read straight from the native frame.
        /// </summary>
        public unsafe int GetLinesize0()
        {
            return pointer->linesize0;
        }

        public unsafe int GetLinesize1()
        {
            return pointer->linesize1;
        }

        public unsafe int GetLinesize2()
        {
            return pointer->linesize2;
        }

        public unsafe int GetLinesize3()
        {
            return pointer->linesize3;
        }

        /// <summary>
        /// Start pointers of each plane, inside the buffer that FillPicStruct attached or that the
        /// native side filled.
        /// </summary>
        public unsafe void* GetData0()
        {
            return pointer->data0;
        }

        public unsafe void* GetData1()
        {
            return pointer->data1;
        }

        public unsafe void* GetData2()
        {
            return pointer->data2;
        }

        public unsafe void* GetData3()
        {
            return pointer->data3;
        }


        /// <summary>
        /// Uses avpicture_fill to set the frame's data and linesize fields for a w by h picture in
        /// fmt inside bufPtr, treating the frame as an AVPicture. The caller still owns the buffer
        /// and must keep it alive while the frame is in use. The cached width, height and
        /// pixelFormat are not changed here. needToFreeData is cleared, so Dispose frees the frame
        /// struct but not the buffer.
        /// </summary>
        public unsafe void FillPicStruct(IntPtr bufPtr, PixelFormat fmt, int w, int h)
        {
            NativeMethods.avpicture_fill((AVPicture*)pointer, (byte*)bufPtr, (global::PixelFormat)fmt, w, h);
            needToFreeData = false;
        }

        /// <summary>
        /// Converts this frame's cached format into dst's cached format with point sampling. This
        /// frame's width and height are used for both sides.
        /// </summary>
        public void ConvertTo(LibAvFrame dst)
        {
            LibAvFrame.Scale(this, pixelFormat, width, height, dst, dst.pixelFormat, width, height, SwsFlags.Point);
        }

        /// <summary>
        /// Same-size conversion with explicit formats: a 640x480 source fills a 640x480
        /// destination. PrintInfo asks libswscale to log its setup.
        /// </summary>
        public static void Convert(LibAvFrame src, PixelFormat srcFormat,
                                   LibAvFrame dst, PixelFormat dstFormat,
                                   int width, int height)
        {
            LibAvFrame.Scale(src, srcFormat, width, height,
                             dst, dstFormat, width, height,
                             SwsFlags.PrintInfo | SwsFlags.Point);
        }

        /// <summary>
        /// Uses each frame's cached size and format, so both frames must have them set. The three
        /// trailing zeros mean no source filter, no destination filter and no extra parameters. If
        /// the conversion throws, the error is rethrown with both images' sizes, formats,
        /// first-plane strides and the flags.
        /// </summary>
        public static unsafe void Scale(LibAvFrame src, LibAvFrame dst, SwsFlags flags)
        {
            SwsContext* ctx = NativeMethods.sws_getContext(
                src.width,
                src.height,
                (global::PixelFormat)src.pixelFormat,
                dst.width,
                dst.height,
                (global::PixelFormat)dst.pixelFormat,
                (int)flags,
                0,
                0,
                0
            );

            // No context means libswscale rejected these sizes or this format pair. Nothing has
            // been allocated yet, so throwing directly is enough.
            if (ctx == null)
            {
                throw new Exception("Cannot initialize the conversion context.");
            }

            try
            {
                // Passing the addresses of data0 and linesize0 hands sws_scale the consecutive
                // plane fields as its arrays. The slice starts at row 0 and covers the full source
                // height, so the whole picture is converted in one call.
                NativeMethods.sws_scale(ctx, &src.pointer->data0,
                                       &src.pointer->linesize0,
                                       0,
                                       src.height,
                                       &dst.pointer->data0,
                                       &dst.pointer->linesize0);
                NativeMethods.sws_freeContext(ctx);
            }
            catch (Exception Ex)
            {
                // special handling for exceptions
                throw new Exception
                (
                    string.Format(
                        "Input image: {0}x{1}, {2}, pitch {3}\n"
                        + "Output image: {4}x{5}, {6}, {7}\n"
                        + "flags: {8}"
                        , src.width, src.height, src.pixelFormat, src.pointer->linesize0,
                        dst.width, dst.height, dst.pixelFormat, dst.pointer->linesize0,
                        flags
                    ), Ex);
            }
        }


        // The scaling mode is programmable
        public static unsafe void Scale(LibAvFrame src, PixelFormat srcFormat, int srcWidth, int srcHeight,
                                        LibAvFrame dst, PixelFormat dstFormat, int dstWidth, int dstHeight,
                                        SwsFlags flags)
        {
            // The caller gives both sizes and formats instead of the cached fields, so frames set
            // up through FillPicStruct can be scaled. For example, 1280x720 to 640x360 halves each
            // side, and flags picks the filter.
            SwsContext* ctx = NativeMethods.sws_getContext(
                srcWidth,
                srcHeight,
                (global::PixelFormat)srcFormat,
                dstWidth,
                dstHeight,
                (global::PixelFormat)dstFormat,
                (int)flags,
                0,
                0,
                0
            );

            if (ctx == null)
            {
                throw new Exception("Cannot initialize the conversion context.");
            }

            try
            {
                NativeMethods.sws_scale(ctx, &src.pointer->data0,
                                       &src.pointer->linesize0,
                                       0,
                                       srcHeight,
                                       &dst.pointer->data0,
                                       &dst.pointer->linesize0);
                NativeMethods.sws_freeContext(ctx);
            }
            catch (Exception Ex)
            {
                // special handling for exceptions
                throw new Exception
                (
                    string.Format(
                        "Input image: {0}x{1}, {2}, pitch {3}\n"
                        + "Output image: {4}x{5}, {6}, {7}\n"
                        + "flags: {8}"
                        , src.width, src.height, src.pixelFormat, src.pointer->linesize0,
                        dst.width, dst.height, dst.pixelFormat, dst.pointer->linesize0,
                        flags
                    ), Ex);
            }
        }

        /// <summary>
        /// Scan0 and Stride together let a caller walk the first plane: row y starts at Scan0 + y *
        /// Stride.
        /// </summary>
        public unsafe IntPtr Scan0
        {
            get
            {
                return new IntPtr(pointer->data0);
            }
        }

        /// <summary>
        /// Width, Height and PixelFormat return the cached fields, not values from the native
        /// frame.
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
        }

        public unsafe int Stride
        {
            get
            {
                return pointer->linesize0;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        public PixelFormat PixelFormat
        {
            get
            {
                return pixelFormat;
            }
        }
    }
}
