/*
 * Displays video frames in a WinForms OpenGL control. Draw can be called from any thread: it takes
 * a reference on a TextureFrame and queues DrawFrameInternal on the UI thread. DrawFrameInternal
 * swaps in the held TextureFrame, or uploads a BitmapFrame into a texture created on first use,
 * and then invalidates the control. OnPaint calls Render, which draws one quad through a fragment
 * shader fed with factor, offset and channel selection. ComputeTargetSize sizes that quad for
 * aspect ratio and zoom. The held TextureFrame's reference is released when the next frame
 * replaces it or when the control is disposed.
 */
extern alias compat;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.Sinks;
using TextPrinter = compat::OpenTK.Graphics.TextPrinter;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// A video display panel based on OpenTK. Shows BitmapFrames (uploaded to a texture) and TextureFrames
    /// (drawn from the shared context) as factor * value + offset of the selected channels.
    /// <see cref="Draw"/> may be called from any thread.
    /// </summary>
    /// \ingroup framesinks
    /// \ingroup gui
    /// \ingroup opengl
    public class VideoControl : GLControl, IVideoControl
    {
        // Holds the current caption
        string caption = "";

        // Holds the texture BitmapFrames are uploaded to
        Texture texture;

        // Holds the TextureFrame on display, with a reference
        TextureFrame textureFrame;

        // Shader and sampler handles
        int programID;
        int samplerID;

        public VideoControl()
        {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            PreserveAspectRatio = true;
            LinearInterpolation = true;
            ShowCaption = false;
            Zoom = 1.0f;
            Background = Color.FromKnownColor(KnownColor.Control);
            Display = DisplayOptions.RGBA;
            Factor = 1.0f;
            Offset = 0.0f;
        }

        [Description("Indicates whether the aspect ratio of the input is preserved."), DefaultValue(true)]
        public bool PreserveAspectRatio { get; set; }

        [Description("The zoom level applied to the display."), DefaultValue(1.0f)]
        public float Zoom { get; set; }

        [Description("The background colour behind and surrounding the video.")]
        public Color Background { get; set; }

        [Description("Indicates whether to show the caption and a framerate counter."), DefaultValue(false)]
        public bool ShowCaption { get; set; }

        [Description("Enables linear interpolation of the displayed texture."), DefaultValue(true)]
        public bool LinearInterpolation { get; set; }

        [Description("Colour channel(s) to display."), DefaultValue(DisplayOptions.RGBA)]
        public DisplayOptions Display { get; set; }

        [Description("Pixel values are scaled with this factor."), DefaultValue(1.0f)]
        public float Factor { get; set; }

        [Description("The offset applied to pixel values after scaling (pixel values are 0..1)."), DefaultValue(0.0f)]
        public float Offset { get; set; }

        /// <summary>
        /// Shows a BitmapFrame or TextureFrame. TextureFrames are kept by a reference until the next frame.
        /// </summary>
        public void Draw(Frame frame, string caption)
        {
            // Returns before any reference is taken, because BeginInvoke needs a created window
            // handle.
            if (Disposing || IsDisposed || !Created) return;
            var textureFrame = frame as TextureFrame;
            // This reference belongs to the queued call, which releases it on disposal or keeps it
            // as the displayed frame.
            if (textureFrame != null)
                textureFrame.RefInc();
            else if (!(frame is BitmapFrame))
                throw new InvalidCastException(string.Format("Cannot display {0}.", frame));
            // Queues the work on the UI thread, so GL calls and field updates run only there, and
            // returns at once.
            BeginInvoke((Action)(() => DrawFrameInternal(frame, caption)));
        }

        private void DrawFrameInternal(Frame frame, string caption)
        {
            var newTextureFrame = frame as TextureFrame;
            // The control may have been disposed after the call was queued, so the reference taken
            // in Draw is dropped here.
            if (Disposing || IsDisposed)
            {
                if (newTextureFrame != null) newTextureFrame.RefDec();
                return;
            }
            this.caption = caption;

            // Both accepted frame kinds are read as VideoFrame for their size.
            var video = (VideoFrame)frame;
            if (AutoSize)
            {
                // Rounds to the nearest pixel. For example, Zoom 1.5 on 640x480 gives 960.5 and
                // 720.5, truncated to 960x720. Setting the minimum and maximum to the same size
                // pins the control to it.
                Size size = new Size((int)(Zoom * video.Width + 0.5f), (int)(Zoom * video.Height + 0.5f));
                base.Size = size;
                MinimumSize = size;
                MaximumSize = size;
            }

            // The texture upload below issues GL calls, which need this control's context current.
            MakeCurrent();
            // The previous frame is released only when it is replaced, so it stays valid for any
            // paint until then.
            if (textureFrame != null)
                textureFrame.RefDec();
            textureFrame = newTextureFrame;
            if (textureFrame == null)
            {
                var bitmap = (BitmapFrame)frame;
                // The texture is created once from the first bitmap and then refreshed in place
                // for every later bitmap.
                if (texture == null)
                    texture = new Texture(bitmap);
                texture.Update(bitmap);
            }

            // Drawing happens in OnPaint; this only schedules it.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Skips GL work when shown in the forms designer.
            if (DesignMode) return;
            MakeCurrent();
            Render();
        }

        private void Render()
        {
            // Identity matrices make vertex coordinates normalized device coordinates from -1 to
            // 1, which the half-extents from ComputeTargetSize rely on.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Viewport(0, 0, Width, Height);
            GL.ClearColor(Background);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            // A held TextureFrame takes precedence over the bitmap texture. With neither, or an ID
            // of 0, only the background is cleared.
            Texture tex = textureFrame != null ? textureFrame.Texture : texture;
            if (tex != null && tex.ID != 0)
            {
                // The shader program and sampler are created once, on the first render that has a
                // texture, while the context is current.
                if (programID == 0)
                {
                    programID = Utils.LinkShaders(Utils.CreateShaderFromResource("Shaders.VideoControl.frag"));
                    samplerID = GL.GenSampler();
                }
                // The sampler keeps the display's filtering off the (possibly shared) texture.
                int filter = (int)(LinearInterpolation ? TextureMagFilter.Linear : TextureMagFilter.Nearest);
                GL.SamplerParameter(samplerID, SamplerParameter.TextureMagFilter, filter);
                GL.SamplerParameter(samplerID, SamplerParameter.TextureMinFilter, filter);
                GL.SamplerParameter(samplerID, SamplerParameter.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.SamplerParameter(samplerID, SamplerParameter.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

                GL.Disable(EnableCap.DepthTest);

                float targetWidth, targetHeight;
                ComputeTargetSize(tex, out targetWidth, out targetHeight);

                GL.UseProgram(programID);
                tex.Bind(TextureUnit.Texture0);
                GL.BindSampler(0, samplerID);
                // Points the shader's image sampler at unit 0, matching the Bind to Texture0.
                GL.Uniform1(GL.GetUniformLocation(programID, "image"), 0);
                GL.Uniform1(GL.GetUniformLocation(programID, "factor"), Factor);
                GL.Uniform1(GL.GetUniformLocation(programID, "offset"), Offset);
                GL.Uniform1(GL.GetUniformLocation(programID, "display"), (int)Display);

                // The first row of the texture is the top of the image.
                GL.Begin(BeginMode.Quads);
                GL.TexCoord2(0, 1); GL.Vertex2(-targetWidth, -targetHeight);
                GL.TexCoord2(1, 1); GL.Vertex2(+targetWidth, -targetHeight);
                GL.TexCoord2(1, 0); GL.Vertex2(+targetWidth, +targetHeight);
                GL.TexCoord2(0, 0); GL.Vertex2(-targetWidth, +targetHeight);
                GL.End();
                GL.UseProgram(0);
                GL.BindSampler(0, 0);
                tex.Unbind();

                // The caption is drawn only when a texture was drawn, inset 2 pixels from the
                // top-left corner.
                if (ShowCaption)
                    using (var printer = new TextPrinter())
                    {
                        printer.Begin();
                        printer.Print(caption, Font, Color.LightGreen, new RectangleF(2, 2, Width - 2, Height - 2));
                        printer.End();
                    }
            }

            // Always swaps, so a cleared background shows even without a frame.
            SwapBuffers();
        }

        /// <summary>
        /// Outputs half-extents in normalized coordinates, where 1 reaches the viewport edge. For
        /// example, an 800x600 control showing 640x360 with aspect preserved: 640*600 &gt;=
        /// 800*360, so the width limits. targetHeight becomes 360/640*800 = 450, giving 1 and 0.75,
        /// a full-width band centred vertically.
        /// </summary>
        private void ComputeTargetSize(Texture tex, out float targetWidth, out float targetHeight)
        {
            targetWidth = Width;
            targetHeight = Height;

            if (PreserveAspectRatio)
            {
                // Width limited
                if (tex.Width * targetHeight >= targetWidth * tex.Height)
                    targetHeight = tex.Height / (float)tex.Width * targetWidth;
                // Height limited
                else
                    targetWidth = tex.Width / (float)tex.Height * targetHeight;
            }

            // With AutoSize the control itself is zoomed.
            float zoom = AutoSize ? 1.0f : Zoom;
            // A zoom above 1 pushes the quad past ±1, so the viewport crops the image.
            targetWidth = zoom * targetWidth / Width;
            targetHeight = zoom * targetHeight / Height;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the reference kept for the displayed TextureFrame before the base control
            // tears down.
            if (textureFrame != null)
            {
                textureFrame.RefDec();
                textureFrame = null;
            }
            base.Dispose(disposing);
        }
    }
}
