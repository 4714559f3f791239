using System;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VLPixelFormat = VideoLib.Frames.PixelFormat;
using GLPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// A 2D OpenGL texture with its size, internal format and sampling parameters. The parameters are
    /// kept here and applied when the texture is allocated (or by <see cref="ApplyParameters"/>).
    /// </summary>
    /// \ingroup opengl
    public class Texture
    {
        public int ID { get; protected set; }
        public int Width { get; protected set; }
        public int Height { get; protected set; }

        public PixelInternalFormat InternalFormat { get; set; }
        public TextureMagFilter MagFilter { get; set; }
        public TextureMinFilter MinFilter { get; set; }
        public TextureMagFilter Filter { set { MagFilter = value; MinFilter = (TextureMinFilter)value; } }
        public TextureWrapMode WrapS { get; set; }
        public TextureWrapMode WrapT { get; set; }
        public TextureWrapMode Wrap { set { WrapS = value; WrapT = value; } }

        /// <summary>
        /// Creates a texture of the given size; it is allocated by Alloc, Create or Update.
        /// </summary>
        public Texture(int width, int height)
        {
            Width = width;
            Height = height;
            InternalFormat = PixelInternalFormat.Rgba32f;
            Filter = TextureMagFilter.Linear;
            Wrap = TextureWrapMode.ClampToEdge;
        }

        /// <summary>
        /// Creates a texture of the size of the given frame; its pixels are uploaded by Update or Create.
        /// </summary>
        public Texture(BitmapFrame frame)
            : this(frame.Width, frame.Height)
        {
        }

        /// <summary>
        /// Wraps an existing texture and reads its size and internal format.
        /// </summary>
        public Texture(int existingId)
            : this(0, 0)
        {
            ID = existingId;
            int previous = GL.GetInteger(GetPName.TextureBinding2D);
            GL.BindTexture(TextureTarget.Texture2D, ID);
            int value;
            GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureWidth, out value);
            Width = value;
            GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureHeight, out value);
            Height = value;
            GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureInternalFormat, out value);
            InternalFormat = (PixelInternalFormat)value;
            GL.BindTexture(TextureTarget.Texture2D, previous);
        }

        public static implicit operator int(Texture texture)
        {
            return texture.ID;
        }

        /// <summary>
        /// Allocates storage of Width x Height in InternalFormat (generating the texture if needed).
        /// </summary>
        /// <returns>Texture ID.</returns>
        public int Alloc()
        {
            return Upload<byte>(null, 0, GLPixelFormat.Rgba, PixelType.UnsignedByte);
        }

        /// <summary>
        /// Changes the size and allocates the storage.
        /// </summary>
        public int ReAlloc(int width, int height)
        {
            Width = width;
            Height = height;
            return Alloc();
        }

        /// <summary>
        /// Allocates the texture and uploads the frame's pixels.
        /// </summary>
        /// <returns>Texture ID.</returns>
        public int Create(BitmapFrame frame)
        {
            Update(frame);
            return ID;
        }

        /// <summary>
        /// Allocates the texture and uploads rows of <paramref name="strideBytes"/> bytes from <paramref name="data"/>.
        /// </summary>
        /// <returns>Texture ID.</returns>
        public int Create<T>(T[] data, int strideBytes, GLPixelFormat format, PixelType type) where T : struct
        {
            return Upload(data, strideBytes, format, type);
        }

        /// <summary>
        /// Uploads the frame's pixels, (re)allocating the texture at the frame's size.
        /// </summary>
        public void Update(BitmapFrame frame)
        {
            Width = frame.Width;
            Height = frame.Height;
            Upload(frame.Data, frame.Stride, frame.Format.ToOpenGLPixelFormat(), frame.Format.ToOpenGLPixelType());
        }

        private int Upload<T>(T[] data, int strideBytes, GLPixelFormat format, PixelType type) where T : struct
        {
            if (ID == 0)
                ID = GL.GenTexture();
            int previous = GL.GetInteger(GetPName.TextureBinding2D);
            GL.BindTexture(TextureTarget.Texture2D, ID);
            if (data != null)
            {
                // Rows are 4-aligned (BitmapFrame) or a whole number of pixels long.
                int bytesPerPixel = BytesPerPixel(format, type);
                if (strideBytes % bytesPerPixel == 0)
                {
                    GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
                    GL.PixelStore(PixelStoreParameter.UnpackRowLength, strideBytes / bytesPerPixel);
                }
                else
                    GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            }
            if (data == null)
                GL.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat, Width, Height, 0, format, type, IntPtr.Zero);
            else
                GL.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat, Width, Height, 0, format, type, data);
            GL.PixelStore(PixelStoreParameter.UnpackRowLength, 0);
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            SetParameters();
            GL.BindTexture(TextureTarget.Texture2D, previous);
            return ID;
        }

        private static int BytesPerPixel(GLPixelFormat format, PixelType type)
        {
            int channels;
            switch (format)
            {
                case GLPixelFormat.Red:
                case GLPixelFormat.Luminance:
                case GLPixelFormat.Alpha:
                case GLPixelFormat.DepthComponent:
                    channels = 1; break;
                case GLPixelFormat.Rg:
                    channels = 2; break;
                case GLPixelFormat.Rgb:
                case GLPixelFormat.Bgr:
                    channels = 3; break;
                default:
                    channels = 4; break;
            }
            switch (type)
            {
                case PixelType.UnsignedByte:
                case PixelType.Byte:
                    return channels;
                case PixelType.UnsignedShort:
                case PixelType.Short:
                case PixelType.HalfFloat:
                    return 2 * channels;
                default:
                    return 4 * channels;
            }
        }

        /// <summary>
        /// Applies the filter and wrap parameters to the texture.
        /// </summary>
        public void ApplyParameters()
        {
            int previous = GL.GetInteger(GetPName.TextureBinding2D);
            GL.BindTexture(TextureTarget.Texture2D, ID);
            SetParameters();
            GL.BindTexture(TextureTarget.Texture2D, previous);
        }

        private void SetParameters()
        {
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)MagFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)MinFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)WrapS);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)WrapT);
        }

        /// <summary>
        /// Reads the texture back into a new BitmapFrame of the given format.
        /// </summary>
        public BitmapFrame ReadFrame(VLPixelFormat format)
        {
            var frame = new BitmapFrame(Width, Height, format);
            int previous = GL.GetInteger(GetPName.TextureBinding2D);
            GL.BindTexture(TextureTarget.Texture2D, ID);
            // BitmapFrame rows are 4-aligned.
            GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
            GL.GetTexImage(TextureTarget.Texture2D, 0, format.ToOpenGLPixelFormat(), format.ToOpenGLPixelType(), frame.Data);
            GL.BindTexture(TextureTarget.Texture2D, previous);
            return frame;
        }

        public void Bind()
        {
            GL.BindTexture(TextureTarget.Texture2D, ID);
        }

        public void Bind(TextureUnit unit)
        {
            GL.ActiveTexture(unit);
            GL.BindTexture(TextureTarget.Texture2D, ID);
        }

        public void Unbind()
        {
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        /// <summary>
        /// Deletes the texture.
        /// </summary>
        public void Free()
        {
            if (ID != 0)
                GL.DeleteTexture(ID);
            ID = 0;
        }

        public override string ToString()
        {
            return string.Format("Texture #{0} ({1}x{2}, {3})", ID, Width, Height, InternalFormat);
        }
    }
}
