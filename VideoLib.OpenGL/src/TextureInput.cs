/*
 * Uploads each incoming BitmapFrame into a new TextureFrame with the configured format, filtering
 * and wrapping, and pushes it on the "out" pin with the bitmap's sequence number. ToString builds
 * a short label for graph output. That label always lists the format and adds filtering or
 * wrapping only where they differ from the constructor's defaults.
 */
using System.Collections.Generic;
using System.Diagnostics;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Converts a BitmapFrame to a TextureFrame.
    /// </summary>
    /// \ingroup processingnodes
    /// \ingroup opengl
    public class TextureInput : Node, IOpenGLNode
    {
        #region Properties

        public PixelInternalFormat InternalFormat { get; set; }

        public TextureMagFilter MagFilter { get; set; }

        public TextureMinFilter MinFilter { get; set; }

        /// <summary>
        /// Write-only shortcut that sets both filters. The cast works for Nearest and Linear
        /// because OpenGL gives them the same values in both filter enums.
        /// </summary>
        public TextureMagFilter Filter { set { MagFilter = value; MinFilter = (TextureMinFilter)value; } }

        public TextureWrapMode WrapS { get; set; }

        public TextureWrapMode WrapT { get; set; }

        /// <summary>
        /// Write-only shortcut that sets the same mode on both axes.
        /// </summary>
        public TextureWrapMode Wrap { set { WrapS = value; WrapT = value; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureInput"/> class.
        /// </summary>
        public TextureInput()
        {
            // The Linear filters and Clamp wrapping set here are the values ToString leaves out of
            // the label.
            InternalFormat = PixelInternalFormat.Rgba16f;
            MagFilter = TextureMagFilter.Linear;
            MinFilter = TextureMinFilter.Linear;
            Wrap = TextureWrapMode.Clamp;

            AddInputPin("in");
            AddOutputPin("out");
        }

        #endregion

        #region Processing

        /// <inheritdoc/>
        public override void Process()
        {
            // Get input BitmapFrame.
            Frame frame = GetInputFrame("in");
            // End-of-stream frames are forwarded without creating a texture.
            if (PassOnEndOfStreamFrame(frame)) return;
            // The new TextureFrame takes its size and SequenceNumber from this bitmap. After
            // PushFrame the node drops its creation reference, so the frame lives on through the
            // references held downstream.
            BitmapFrame bitmapFrame = CastFrameTo<BitmapFrame>(frame);

            // Generate TextureFrame.
            TextureFrame textureFrame = new TextureFrame(bitmapFrame.Width, bitmapFrame.Height) {
                InternalFormat = InternalFormat,
                MagFilter = MagFilter,
                MinFilter = MinFilter,
                WrapS = WrapS,
                WrapT = WrapT,
                SequenceNumber = bitmapFrame.SequenceNumber,
            };

            // Upload pixel data to texture.
            textureFrame.Texture.Update(bitmapFrame);

            // Push texture onto output queue.
            PushFrame(textureFrame);

            // Remove initial reference.
            textureFrame.RefDec();
        }

        #endregion

        #region GraphViz

        /// <summary>
        /// Example: with the defaults, a node named tex gives "tex(Rgba16f)". MinFilter
        /// LinearMipmapLinear, MagFilter Linear and ClampToEdge on both axes give "tex(Rgba16f,
        /// LinMipLin/Linear, Edge)".
        /// </summary>
        public override string ToString()
        {
            List<string> operations = new List<string>();

            // Uniform parameters
            operations.Add(InternalFormat.ToString());
            // The filters are compared as integers because they belong to different enum types.
            // Equal filters are shown once, and only when not Linear.
            if ((int)MinFilter != (int)MagFilter)
                operations.Add(string.Format(
                    "{0}/{1}", ToString(MinFilter), ToString(MagFilter)
                ));
            else
            if (MinFilter != TextureMinFilter.Linear)
                operations.Add(ToString(MinFilter));
            // Wrapping follows the same rule: differing modes are shown as S/T, and equal modes
            // only when not Clamp.
            if (WrapS != WrapT)
                operations.Add(string.Format(
                    "{0}/{1}", ToString(WrapS), ToString(WrapT)
                ));
            else
            if (WrapS != TextureWrapMode.Clamp)
                operations.Add(ToString(WrapS));

            return string.Format(
                "{0}({1})", Name, string.Join(", ", operations.ToArray())
            );
        }

        private static string ToString(TextureMinFilter filter)
        {
            switch (filter)
            {
            case TextureMinFilter.Linear:
                return "Linear";
            case TextureMinFilter.LinearMipmapLinear:
                return "LinMipLin";
            case TextureMinFilter.LinearMipmapNearest:
                return "LinMipNN";
            case TextureMinFilter.Nearest:
                return "NN";
            case TextureMinFilter.NearestMipmapLinear:
                return "NNMipLin";
            case TextureMinFilter.NearestMipmapNearest:
                return "NNMipNN";
            }

            // Values outside the switch fall back to the enum's own name.
            return filter.ToString();
        }

        private static string ToString(TextureMagFilter filter) {
            // Magnification filters reuse the minification names, because Nearest and Linear share
            // their values across the two enums.
            return ToString((TextureMinFilter)filter);
        }

        private static string ToString(TextureWrapMode wrap)
        {
            switch (wrap)
            {
            case TextureWrapMode.ClampToBorder:
                return "Border";
            case TextureWrapMode.ClampToEdge:
                return "Edge";
            case TextureWrapMode.MirroredRepeat:
                return "Mirror";
            }

            // Unlisted modes such as Clamp and Repeat print under their enum names.
            return wrap.ToString();
        }

        #endregion
    }
}
