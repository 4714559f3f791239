/*
 * Displays a left and right bitmap pair as one stereo image in an OpenGL control, combining the
 * two in a fragment shader selected by StereoMode. Draw can be called from any thread; it queues
 * DrawImageInternal on the UI thread, which uploads both bitmaps into textures and invalidates the
 * control. The Paint handler then calls Render, which clears to Background and sizes a quad with
 * ComputeTargetSize. Render then binds both textures, sends the shader uniforms, optionally
 * overlays the caption and swaps buffers. The shader is linked on Load, and in the designer Paint
 * draws a GDI+ placeholder instead of using OpenGL.
 */
extern alias compat;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;      // DescriptionAttribute
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Sinks;
using TextPrinter = compat::OpenTK.Graphics.TextPrinter;
using TextExtents = compat::OpenTK.Graphics.TextExtents;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// A video display panel/passive sink based on OpenTK. This control is appropriate for displaying
    /// stereoscopic video created from two <see cref="System.Drawing.Bitmap"/> input frames.
    /// </summary>
    /// \ingroup framesinks
    /// \ingroup gui
    /// \ingroup opengl
    public partial class StereoVideoControl: GLControl, IStereoVideoControl
    {
        // To get rid of "can be accessed only in design mode" warning
        protected bool InDesignMode
        {
            // True in the designer, including when only the hosting form is sited in a designer
            // and DesignMode itself is false.
            get {
                return base.DesignMode || (ParentForm != null && ParentForm.Site != null);
            }
        }

        // Holds the current caption
        string caption = "";

        // Holds stereo texture pair
        Texture textureLeft;
        Texture textureRight;

        // Indicates whether stereo mode has changed
        bool dirty = true;

        // Holds selected stereo mode.
        StereoMode stereoMode;

        // Shader handle
        int programID;

        /// <summary>
        /// StereoMode is assigned through its property, so dirty is true and the first Render sends
        /// both sampler units and the mode.
        /// </summary>
        public StereoVideoControl()
        {
            InitializeComponent();
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            StereoMode = VideoLib.OpenGL.StereoMode.FullColourAnaglyphRedCyan;
            PreserveAspectRatio = true;
            LinearInterpolation = true;
            ShowCaption = false;
            Zoom = 1.0f;
            Background = Color.FromKnownColor(KnownColor.Control);
        }

        [Description(
@"Indicates whether the aspect ratio of the input is preserved."
        ), DefaultValue(true)]
        public bool PreserveAspectRatio { get; set; }

        [Description(
@"The zoom level applied to the display."
        ), DefaultValue(1.0f)]
        public float Zoom { get; set; }

        [Description(
@"The background colour behind and surrounding the video."
        )]
        public Color Background { get; set; }

        [Description(
@"Indicates whether to show the caption and a framerate counter."
        ), DefaultValue(false)]
        public bool ShowCaption { get; set; }

        [Description(
@"Enables linear interpolation of the displayed texture."
        ), DefaultValue(true)]
        public bool LinearInterpolation { get; set; }

        [Description(
@"The stereo mode to use."
        ), DefaultValue(VideoLib.OpenGL.StereoMode.FullColourAnaglyphRedCyan)]
        public StereoMode StereoMode {
            get { return stereoMode; }
            // Setting the mode only marks the uniforms stale; the shader receives the new value on
            // the next Render.
            set { stereoMode = value; dirty = true; }
        }

        private void InitGL()
        {
            programID = Utils.LinkShaders(
                Utils.CreateShaderFromResource("Shaders.StereoVideoControl.frag")
            );
        }

        /// <summary>
        /// Returns at once: the upload is marshalled to the UI thread with BeginInvoke, so several
        /// frame pairs can be queued before any is drawn.
        /// </summary>
        public void Draw(BitmapFrame bitmapFrameL, BitmapFrame bitmapFrameR, String caption) {
            if (!Disposing && Created)
                BeginInvoke((Action) (() => DrawImageInternal(bitmapFrameL, bitmapFrameR, caption)));
        }

        private void DrawImageInternal(BitmapFrame bitmapL, BitmapFrame bitmapR, String caption)
        {
            // Checked again because the control can be disposed between BeginInvoke and the
            // delegate running.
            if (Disposing || !Created) return;
            this.caption = caption;

            // With AutoSize the control is fixed to the zoomed size of the left bitmap, rounded to
            // nearest. Example: Zoom 1.5 and a width of 641 give (int)(961.5 + 0.5) = 962.
            if (this.AutoSize)
            {
                Size size = new Size(
                    (int)(Zoom * bitmapL.Width + 0.5f),
                    (int)(Zoom * bitmapL.Height + 0.5f)
                );
                base.Size = size;
                this.MinimumSize = size;
                this.MaximumSize = size;
            }

            // The texture upload needs this control's GL context to be current on the UI thread.
            MakeCurrent();

            // Textures are created from the first frame pair and then reused through Update.
            // Filter follows LinearInterpolation at creation, so later changes to that property do
            // not reach existing textures.
            if (textureLeft == null)
                textureLeft = new Texture(bitmapL) {
                    Filter = LinearInterpolation ?
                        TextureMagFilter.Linear :
                        TextureMagFilter.Nearest,
                    Wrap = TextureWrapMode.ClampToEdge
                };
            if (textureRight == null)
                textureRight = new Texture(bitmapR) {
                    Filter = LinearInterpolation ?
                        TextureMagFilter.Linear :
                        TextureMagFilter.Nearest,
                    Wrap = TextureWrapMode.ClampToEdge
                };

            textureLeft.Update(bitmapL);
            textureRight.Update(bitmapR);

            // Drawing happens in the Paint handler; Invalidate only schedules it.
            Invalidate();
        }

        private void Render()
        {
            // Setup orthographic projection
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Viewport(0, 0, Width, Height);
            // Rendering goes to the back-left buffer and becomes visible through SwapBuffers at
            // the end of Render.
            GL.DrawBuffer(DrawBufferMode.BackLeft);
            GL.ClearColor(Background);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            // Until the first frame pair arrives, only the Background clear is shown.
            if (textureLeft != null && textureRight != null)
            {
                GL.Enable(EnableCap.Texture2D);
                GL.Disable(EnableCap.DepthTest);
                // Depth testing and depth writes are off while the quad and caption are drawn, and
                // both are restored before the swap.
                GL.DepthMask(false);

                // Compute target quad size based on output size and aspect ratio.
                float targetWidth, targetHeight;
                // Only the left texture's size drives the layout; the right texture is sampled
                // over the same quad.
                ComputeTargetSize(textureLeft, out targetWidth, out targetHeight);

                // Bind shader and update uniforms
                GL.UseProgram(programID);
                textureLeft.Bind(TextureUnit.Texture0);
                textureRight.Bind(TextureUnit.Texture1);

                // Recomputed every frame because moving the control changes its screen position
                // without setting dirty.
                Point screenPosition = PointToScreen(Point.Empty);

                // Pass the control's screen position to the shader.
                GL.Uniform2(
                    GL.GetUniformLocation(programID, "screenPos"),
                    new Vector2(
                        screenPosition.X,
                        screenPosition.Y
                    )
                );

                // Row interlacing maps gl_FragCoord to screen rows with the control's height.
                GL.Uniform1(GL.GetUniformLocation(programID, "height"), (float)Height);

                // Uniform values persist in the program object, so the samplers and the mode are
                // sent only after StereoMode changes. screenPos and height are sent every frame
                // because they follow the control's position and size.
                if (dirty) {
                    GL.Uniform1(
                        GL.GetUniformLocation(programID, "inputL"),
                        0
                    );
                    GL.Uniform1(
                        GL.GetUniformLocation(programID, "inputR"),
                        1
                    );
                    GL.Uniform1(
                        GL.GetUniformLocation(programID, "stereoMode"),
                        (int)StereoMode
                    );
                    dirty = false;
                }

                // Draw quad
                GL.Begin(BeginMode.Quads);
                // Texture coordinate t = 0 sits at the top edge, so the texture's first row
                // appears at the top; FboNode's quad uses the opposite direction. The vertices are
                // the normalized half-extents from ComputeTargetSize, so the image is centred.
                GL.TexCoord2(0, 1); GL.Vertex2(-targetWidth, -targetHeight);
                GL.TexCoord2(1, 1); GL.Vertex2(+targetWidth, -targetHeight);
                GL.TexCoord2(1, 0); GL.Vertex2(+targetWidth, +targetHeight);
                GL.TexCoord2(0, 0); GL.Vertex2(-targetWidth, +targetHeight);
                GL.End();
                GL.UseProgram(0);
                textureRight.Unbind();
                textureLeft.Unbind();
                
                // Print caption
                if (ShowCaption)
                    using (TextPrinter printer = new TextPrinter())
                    {
                        TextExtents captionSize = printer.Measure(caption, Font);
                        float width = captionSize.BoundingBox.Width + 1;
                        float height = captionSize.BoundingBox.Height + 1;
                        printer.Begin();
                        // The caption is printed in black at every offset of a 3 by 3 grid around
                        // (2,2), then in white at (2,2). This gives white text with a one-pixel
                        // black outline. The rectangle is one pixel larger than the measured text
                        // in each direction.
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(1, 1, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(2, 1, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(3, 1, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(1, 2, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(2, 2, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(3, 2, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(1, 3, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(2, 3, width, height));
                        printer.Print(caption, Font, Color.Black,
                            new RectangleF(3, 3, width, height));
                        printer.Print(caption, Font, Color.White,
                            new RectangleF(2, 2, width, height));
                        printer.End();
                    }

                GL.DepthMask(true);
                GL.Enable(EnableCap.DepthTest);
            }

            SwapBuffers();
        }

        /// <summary>
        /// Returns half-extents in normalized device coordinates, where 1 fills the control along
        /// that axis. With aspect preservation the limiting axis keeps its full size. Example: a
        /// control of 800x400 and a texture of 640x480 give 640*400 = 256000 &lt; 800*480 = 384000,
        /// so the height limits. The width becomes 640/480*400 = 533.3, and the results are
        /// 533.3/800 = 0.667 and 400/400 = 1, leaving Background bars at the sides.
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

            targetWidth = targetWidth / Width;
            targetHeight = targetHeight / Height;
        }

        /// <summary>
        /// Initializes OpenGL resources when the control is loaded outside the designer.
        /// </summary>
        private void StereoVideoControl_Load(object sender, EventArgs e)
        {
            // The shader is linked here, after the control and its GL context exist, and never in
            // the designer.
            if (!InDesignMode)
                InitGL();
        }

        /// <summary>
        /// Handles repainting of the <see cref="StereoVideoControl"/>.
        /// </summary>
        private void StereoVideoControl_Paint(object sender, PaintEventArgs e)
        {
            // The designer shows a static film-strip picture drawn with GDI+, so no GL context is
            // needed there.
            if (InDesignMode)
            {
                e.Graphics.Clear(BackColor);
                int outline = 4, margin = 6, cell = 10;

                // Fill background
                e.Graphics.FillRectangle(
                    new SolidBrush(Color.Black),
                    ClientRectangle);

                // Draw perforations
                for (int y = 4; y < Height; y += cell * 2) {
                    // Square perforations of size cell run down both edges every 2 * cell pixels,
                    // starting at y = 4.
                    e.Graphics.FillRectangle(
                        new SolidBrush(Color.LightGray),
                        margin, y, cell, cell);
                    e.Graphics.FillRectangle(
                        new SolidBrush(Color.LightGray),
                        Width - margin - cell, y, cell, cell);
                }

                // Draw film frames
                int y1 = (int)(0.1 * Height + 0.5),
                    y2 = (int)(0.9 * Height + 0.5);
                // Three light-grey frames between the perforation columns are separated by black
                // gaps of height outline, centred at 10% and 90% of the height.
                e.Graphics.FillRectangle(
                    new SolidBrush(Color.LightGray),
                    margin * 2 + cell, 0,
                    Width - margin * 4 - cell * 2, y1 - outline / 2);
                e.Graphics.FillRectangle(
                    new SolidBrush(Color.LightGray),
                    margin * 2 + cell, y1 + outline / 2,
                    Width - margin * 4 - cell * 2, y2 - y1 - outline);
                e.Graphics.FillRectangle(
                    new SolidBrush(Color.LightGray),
                    margin * 2 + cell, y2 + outline / 2,
                    Width - margin * 4 - cell * 2, Height - (y2 + outline / 2));

                // Draw name
                Font titleFont = new Font(
                    Font.FontFamily,
                    16,
                    FontStyle.Bold
                );
                string labelText = "New OpenGL" + Environment.NewLine +
                                   "Stereo Video" + Environment.NewLine +
                                   "Panel";
                var formatter = new StringFormat() {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                e.Graphics.DrawString(
                    labelText,
                    titleFont,
                    new SolidBrush(ForeColor),
                    Width / 2, Height / 2,
                    formatter);
            }
            else
            {
                // Render expects this control's context to be current, so it is made current
                // first.
                MakeCurrent();
                Render();
            }
        }
    }
}
