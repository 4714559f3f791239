/*
 * WinForms OpenGL control that shows a stereo pair on a quad-buffered display: the left frame is
 * drawn into the back-left buffer, the right frame into the back-right buffer, and one swap
 * presents both. Frames arrive through Draw, possibly from another thread, and are marshalled onto
 * the UI thread with BeginInvoke. There they are uploaded into two textures that are re-created
 * only when the frame size changes, and Paint then calls Render. GL state is set once on Load. In
 * the designer no GL calls are made, and a film-strip placeholder is drawn with GDI+ instead.
 */
extern alias compat;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.Sinks;
using TextPrinter = compat::OpenTK.Graphics.TextPrinter;

namespace VideoLib.OpenGL {
    public class QuadBufferedStereoVideoControl: GLControl, IStereoVideoControl {
        public bool ShowCaption { get; set; }

        /// <summary>
        /// Also true when the parent form is sited, so the control acts as in design mode while its
        /// host form is open in a designer, even if its own DesignMode flag is false.
        /// </summary>
        protected bool InDesignMode => DesignMode || (ParentForm != null && ParentForm.Site != null);

        IContainer components;

        /// <summary>
        /// GL texture names for the two eyes; 0 means no texture, which Render, FreeTextures and
        /// Dispose all test.
        /// </summary>
        int textureIdLeft;
        int textureIdRight;

        string caption = "";
        /// <summary>
        /// Size the two textures were allocated at; Size.Empty means none, so the first non-empty
        /// frame triggers allocation.
        /// </summary>
        Size textureSize = Size.Empty;

        /// <summary>
        /// The pixel format asks for 32-bit color, an 8-bit depth buffer, no stencil or
        /// multisampling, a 32-bit accumulation buffer, two buffers and stereo, which supplies the
        /// BackLeft and BackRight buffers that Render draws into.
        /// </summary>
        public QuadBufferedStereoVideoControl()
            : base(new GraphicsMode(new ColorFormat(32), 8, 0, 0, new ColorFormat(32), 2, true))
        {
            InitializeComponent();

            // Not selectable, so it takes no keyboard focus; ResizeRedraw repaints the control on
            // every resize.
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);

            ShowCaption = false;
        }

        void InitGL()
        {
            // Depth, blending and lighting are off because Render only draws flat textured quads;
            // the sky-blue clear color shows while no textures exist.
            GL.ClearColor(Color.SkyBlue);

            GL.Enable(EnableCap.Texture2D);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Lighting);

            GL.DepthMask(false);
        }

        void SetupViewport()
        {
            MakeCurrent();
            // Maps one unit to one pixel with the origin at the bottom-left, so Render's quad
            // corners run from (0,0) to (Width,Height).
            GL.Viewport(0, 0, Width, Height);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.Ortho(0, Width, 0, Height, -1, 1);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
        }

        void AllocTextures(Size size)
        {
            // A matching size reuses the existing textures, so each frame needs only the sub-image
            // uploads. A 0x0 frame equals Size.Empty and never allocates, which leaves Render to
            // clear.
            if (textureSize == size)
                return;

            FreeTextures();

            textureSize = size;

            textureIdLeft = GL.GenTexture();

            GL.BindTexture(TextureTarget.Texture2D, textureIdLeft);
            // Null data reserves storage only, and FillTexture writes the pixels later. Linear
            // filtering smooths the image when the control size differs from the frame size.
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, size.Width, size.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            textureIdRight = GL.GenTexture();

            GL.BindTexture(TextureTarget.Texture2D, textureIdRight);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, size.Width, size.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        void FreeTextures()
        {
            // Resetting the names to 0 makes a second call a no-op and tells Render there is
            // nothing to draw.
            if (textureIdLeft != 0) {
                GL.DeleteTexture(textureIdLeft);
                textureIdLeft = 0;
            }
            if (textureIdRight != 0) {
                GL.DeleteTexture(textureIdRight);
                textureIdRight = 0;
            }
        }

        public void Draw(BitmapFrame bitmapFrameL, BitmapFrame bitmapFrameR, string caption)
        {
            // Can be called from a worker thread. BeginInvoke needs a window handle, hence the
            // Created check, and the call returns without waiting for the upload.
            if (!Disposing && Created)
                BeginInvoke(new Action(() => DrawImageInternal(bitmapFrameL, bitmapFrameR, caption)));
        }

        void DrawImageInternal(BitmapFrame bitmapL, BitmapFrame bitmapR, string caption)
        {
            // Checked again because the control may have been disposed between queueing and
            // running.
            if (Disposing || !Created)
                return;

            this.caption = caption;
            // The GL context must be current on this thread before the texture calls below.
            MakeCurrent();

            var size = new Size(bitmapL.Width, bitmapL.Height);
            // The left frame sets the size for both textures. With AutoSize, equal minimum and
            // maximum sizes pin the control to it; for example, a 1280x720 frame fixes the control
            // at 1280x720. The test runs before AllocTextures updates textureSize, so it fires
            // only when the size changes.
            if (AutoSize && textureSize != size) {
                Size = size;
                MinimumSize = size;
                MaximumSize = size;
            }

            AllocTextures(size);

            FillTexture(textureIdLeft, bitmapL);
            FillTexture(textureIdRight, bitmapR);
            
            // The viewport is refreshed because the control may just have been resized; Invalidate
            // then schedules Paint, which calls Render.
            SetupViewport();
            Invalidate();
        }

        void FillTexture(int textureId, BitmapFrame bitmap)
        {
            GL.BindTexture(TextureTarget.Texture2D, textureId);
            // BitmapFrame rows are 4-aligned; the layout and component type come from the frame's format.
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            // Uploads into the storage made by AllocTextures at the same frame size, so the full
            // rectangle at 0,0 fits.
            GL.TexSubImage2D<byte>(TextureTarget.Texture2D, 0, 0, 0, bitmap.Width, bitmap.Height, bitmap.Format.ToOpenGLPixelFormat(), bitmap.Format.ToOpenGLPixelType(), bitmap.Data);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        void Render()
        {
            // Both textures must exist; otherwise the current draw buffer is cleared to the clear
            // color.
            if (textureIdLeft != 0 && textureIdRight != 0) {
                GL.DrawBuffer(DrawBufferMode.BackLeft);
                GL.BindTexture(TextureTarget.Texture2D, textureIdLeft);
                GL.Begin(BeginMode.Quads);
                // t=1 sits at the bottom edge y=0 and t=0 at the top edge y=Height, flipping the
                // image so that the frame's first data row appears at the top.
                GL.TexCoord2(0, 1); GL.Vertex2(0, 0);
                GL.TexCoord2(1, 1); GL.Vertex2(Width, 0);
                GL.TexCoord2(1, 0); GL.Vertex2(Width, Height);
                GL.TexCoord2(0, 0); GL.Vertex2(0, Height);
                GL.End();
                GL.BindTexture(TextureTarget.Texture2D, 0);

                // The caption is printed into each eye's buffer so it shows in both views.
                if (ShowCaption)
                    using (var printer = new TextPrinter()) {
                        printer.Begin();
                        printer.Print(caption, Font, Color.LightGreen, new RectangleF(2, 2, Width - 2, Height - 2));
                        printer.End();
                    }

                // Same quad repeated for the right eye, into the back-right buffer.
                GL.DrawBuffer(DrawBufferMode.BackRight);
                GL.BindTexture(TextureTarget.Texture2D, textureIdRight);
                GL.Begin(BeginMode.Quads);
                GL.TexCoord2(0, 1); GL.Vertex2(0, 0);
                GL.TexCoord2(1, 1); GL.Vertex2(Width, 0);
                GL.TexCoord2(1, 0); GL.Vertex2(Width, Height);
                GL.TexCoord2(0, 0); GL.Vertex2(0, Height);
                GL.End();
                GL.BindTexture(TextureTarget.Texture2D, 0);

                if (ShowCaption)
                    using (var printer = new TextPrinter()) {
                        printer.Begin();
                        printer.Print(caption, Font, Color.LightGreen, new RectangleF(2, 2, Width - 2, Height - 2));
                        printer.End();
                    }
            } else {
                GL.Clear(ClearBufferMask.ColorBufferBit);
            }
            // One swap presents both back buffers.
            SwapBuffers();
        }

        private void StereoVideoControl_Load(object sender, EventArgs e)
        {
            // GL state is set up only outside the designer.
            if (!InDesignMode)
                InitGL();
        }

        private void StereoVideoControl_Paint(object sender, PaintEventArgs e)
        {
            if (InDesignMode) {
                // draw text because the OpenGL may not work at design mode
                e.Graphics.Clear(BackColor);
                int borderWidth = 4, margin = 6, cell = 10;

                // draw border
                e.Graphics.FillRectangle(new SolidBrush(Color.Black), ClientRectangle);

                // draw profile of reels
                for (int y = borderWidth; y < Height; y += 2 * cell) {
                    // reel left
                    e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                        margin, y, cell, cell);

                    // reel right
                    e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                        Width - margin - cell, y, cell, cell);
                }

                // draw tape
                int tapeTop = (int)(0.1 * Height + 0.5);
                // Adding 0.5 before the cast rounds to the nearest pixel. With Height 200, tapeTop
                // is 20 and tapeBottom 180, giving grey bands at y 0–18, 22–178 and 182–200 with
                // 4-pixel black gaps between them. Horizontally the bands span x=22 to Width-22,
                // between the two columns of 10-pixel reel squares spaced 20 pixels apart.
                int tapeBottom = (int)(0.9 * Height + 0.5);

                e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                    2 * margin + cell, 0, Width - 4 * margin - 2 * cell, tapeTop - borderWidth / 2);

                e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                    2 * margin + cell, tapeTop + borderWidth / 2, Width - 4 * margin - 2 * cell, tapeBottom - tapeTop - borderWidth);

                e.Graphics.FillRectangle(new SolidBrush(Color.LightGray),
                    2 * margin + cell, tapeBottom + borderWidth / 2, Width - 4 * margin - 2 * cell, Height - (tapeBottom + borderWidth / 2));

                // draw caption
                var fontBold = new Font(Font.FontFamily, 16, FontStyle.Bold);
                string caption = "OpenGL" + Environment.NewLine + "Video" + Environment.NewLine + "Panel";
                var stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

                e.Graphics.DrawString(caption, fontBold, new SolidBrush(ForeColor), Width / 2, Height / 2, stringFormat);
                return;
            }
            // Outside the designer, painting goes through Render with this control's context
            // current.
            MakeCurrent();
            Render();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            // Textures are freed only while the handle exists, since MakeCurrent needs the
            // window's context. Only the left name is tested because both names are allocated and
            // freed together.
            if (disposing && textureIdLeft != 0 && IsHandleCreated) {
                MakeCurrent();
                FreeTextures();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets designer-style scaling and hooks the Load and Paint handlers.
        /// </summary>
        void InitializeComponent()
        {
            SuspendLayout();

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "StereoVideoControl";
            Load += StereoVideoControl_Load;
            Paint += StereoVideoControl_Paint;
            ResumeLayout(false);
        }
    }
}
