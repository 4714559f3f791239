/*
 * Video frame backed by a GL texture, with a reference count that decides when the texture is
 * deleted. A frame built from a size owns its texture. A frame built from an existing texture
 * name, or copied through copyTo, does not. A copy shares the source's texture and keeps the
 * source counted until its own count reaches zero, then releases it. Deletion goes through a
 * static handler that can be replaced.
 */
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;

namespace VideoLib.OpenGL {
    public class TextureFrame: VideoFrame, IRefCountedFrame {
        public delegate void DeleteTextureDelegate(int textureId);
        /// <summary>
        /// Static and shared by all frames; the static constructor sets it to
        /// DefaultDeleteTextureHandler.
        /// </summary>
        public static DeleteTextureDelegate DeleteTextureHandler;

        public Texture Texture { get; protected set; }

        public PixelInternalFormat InternalFormat { get { return Texture.InternalFormat; } set { Texture.InternalFormat = value; } }
        public TextureMagFilter MagFilter { get { return Texture.MagFilter; } set { Texture.MagFilter = value; } }
        public TextureMinFilter MinFilter { get { return Texture.MinFilter; } set { Texture.MinFilter = value; } }
        /// <summary>
        /// The cast works for Nearest and Linear, whose GL values are the same for magnification
        /// and minification.
        /// </summary>
        public TextureMagFilter Filter { set { MagFilter = value; MinFilter = (TextureMinFilter)value; } }
        public TextureWrapMode WrapS { get { return Texture.WrapS; } set { Texture.WrapS = value; } }
        public TextureWrapMode WrapT { get { return Texture.WrapT; } set { Texture.WrapT = value; } }
        public TextureWrapMode Wrap { set { WrapS = value; WrapT = value; } }

        public int Alloc()
        {
            return Texture.Alloc();
        }

        public void Bind()
        {
            Texture.Bind();
        }

        public void Bind(TextureUnit unit)
        {
            Texture.Bind(unit);
        }

        public void Unbind()
        {
            Texture.Unbind();
        }

        static TextureFrame()
        {
            DeleteTextureHandler = new DeleteTextureDelegate(DefaultDeleteTextureHandler);
        }

        public TextureFrame(int width, int height)
        {
            refCount = 1;
            // Only this constructor sets needToFree, so only frames made from a size delete their
            // texture.
            needToFree = true;

            Width = width;
            Height = height;
            Texture = new Texture(width, height);
        }

        public TextureFrame(int textureId)
        {
            refCount = 1;
            // Wraps a texture created elsewhere; its width and height are read from it, and this
            // frame never deletes it.
            needToFree = false;

            Texture = new Texture(textureId);
            Width = Texture.Width;
            Height = Texture.Height;
        }

        // Copies share the texture of the frame they were made from and hold a reference to it.
        private TextureFrame(TextureFrame source)
        {
            refCount = 1;
            needToFree = false;
            shared = source;

            Texture = source.Texture;
            Width = source.Width;
            Height = source.Height;
            SequenceNumber = source.SequenceNumber;
        }

        public override void copyTo(ref Frame newFrame)
        {
            // Worked example: frame A starts at 1, and copyTo raises it to 2 and returns B at 1
            // holding A. B.RefDec drops B to 0, deletes nothing and drops A to 1. A.RefDec then
            // drops A to 0 and deletes the texture.
            RefInc();
            newFrame = new TextureFrame(this);
        }

        public static implicit operator Texture(TextureFrame frame)
        {
            return frame.Texture;
        }

        public static TextureFrame CreateToMatch(TextureFrame other)
        {
            // Copies size, sequence number and sampling state but not pixel data; the nodes here
            // call Alloc on the result before drawing.
            var result = new TextureFrame(other.Width, other.Height);
            result.SequenceNumber = other.SequenceNumber;
            result.InternalFormat = other.InternalFormat;
            result.MinFilter = other.MinFilter;
            result.MagFilter = other.MagFilter;
            result.WrapS = other.WrapS;
            result.WrapT = other.WrapT;
            return result;
        }
        #region Reference counting
        int refCount;
        bool needToFree;
        TextureFrame shared;

        public int RefCount { get { return refCount; } }

        public static void DefaultDeleteTextureHandler(int textureID)
        {
            GL.DeleteTexture(textureID);
        }

        ~TextureFrame()
        {
            // An owning frame collected while still counted deletes its texture here; after a
            // RefDec to zero the count is 0 and nothing happens.
            if (refCount > 0) {
                if (needToFree)
                    DeleteTextureHandler(Texture);
            }
        }

        public void RefInc()
        {
            System.Threading.Interlocked.Increment(ref refCount);
        }

        public void RefDec()
        {
            // Interlocked.Decrement returns 0 on exactly one call, so the texture and the shared
            // source are released once.
            if (System.Threading.Interlocked.Decrement(ref refCount) == 0) {
                if (Texture != null && needToFree) {
                    DeleteTextureHandler(Texture);
                    Texture = null;
                }
                if (shared != null) {
                    shared.RefDec();
                    shared = null;
                }
            }
        }
        #endregion
        public override string ToString()
        {
            return string.Format("{0} ({1}x{2}, #{3})", GetType().Name, Width, Height, Texture.ID);
        }
    }
}
