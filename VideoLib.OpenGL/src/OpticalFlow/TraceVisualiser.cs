/*
 * Draws optical-flow traces: grid points from the first flow frame are moved by each new flow
 * frame, and every move is drawn as a line segment into an off-screen framebuffer. Process checks
 * the flow format, sizes the framebuffer and sets up blending and an identity projection. It then
 * draws either the camera image or a faint black quad, adds the lines, restores GL state and reads
 * the result back as a BGR24 frame. The render texture is never cleared, so with the faint quad
 * older segments stay and darken a little each frame, leaving trails.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using VideoLib.Frames;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace VideoLib.OpenGL.OpticalFlow
{
    public class TraceVisualiser : Node, IOpenGLNode
    {
        Texture ImageTexture;

        // configuration properties
        public int Width { get; set; }
        public int Height { get; set; }
        public int GridSize { get; set; }
        public Color LineColor { get; set; }
        public bool ShowImage { get; set; }
        /// <summary>
        /// Alpha of the black quad drawn each frame when ShowImage is false; at 0.1 every earlier
        /// pixel keeps about 90% of its colour per frame.
        /// </summary>
        public float FadeFactor { get; set; }

        /// <summary>
        /// Construct a new TraceVisualiser.
        /// </summary>
        public TraceVisualiser()
        {
            Width = 400;
            Height = 300;
            GridSize = 8;
            LineColor = Color.LightYellow;
            ShowImage = false;
            FadeFactor = 0.1f;

            AddInputPins("image", "flow");
            AddOutputPin("out");
        }

        /// <summary>
        /// Grid points in flow-frame pixels, built once from the first flow frame and advanced by
        /// the flow on every call.
        /// </summary>
        OpenTK.Vector2[] Positions;

        int FramebufferID;
        Texture RenderTexture;
        /// <summary>
        /// Size the framebuffer was last set up for; it starts at 0 by 0, so the first SetupFBO
        /// call with a non-zero Width and Height allocates.
        /// </summary>
        Size FramebufferSize;

        public override void Process()
        {
            var frames = GetInputFrames();
            if (PassOnEndOfStreamFrame(frames))
                return;

            var bitmaps = CastFramesTo<BitmapFrame>(frames);

            // The flow is read as raw floats in DrawLines, so any other component type is rejected
            // before drawing.
            if ((bitmaps["flow"].Format & PixelFormat.TypeMask) != PixelFormat.Single)
            {
                throw new NotSupportedException(string.Format("Flow needs to have float components (format is {0}).", bitmaps["flow"].Format));
            }

            // DrawLines reads four floats per pixel and takes the motion from the third and
            // fourth, so four components are required.
            if ((bitmaps["flow"].Format & PixelFormat.FourColours) == 0)
            {
                throw new NotSupportedException(
                    string.Format("Flow needs to have 4 components (format is {0}).", bitmaps["flow"].Format));
            }

            // The texture is created from the first image frame only; later frames just upload new
            // pixels through Update.
            if (ImageTexture == null)
            {
                ImageTexture = new Texture(bitmaps["image"]) { InternalFormat = PixelInternalFormat.Rgb };
            }

            SetupFBO();

            InitDrawing();

            if (ShowImage)
            {
                DrawImage(bitmaps["image"]);
            }
            else
            {
                DrawTransparentQuad();
            }

            DrawLines(bitmaps["flow"]);

            StopDrawing();

            // The read-back frame takes the image input's sequence number so it stays in step with
            // the source.
            var bitmap = RenderTexture.ReadFrame(PixelFormat.BGR24);
            bitmap.SequenceNumber = bitmaps["image"].SequenceNumber;

            PushFrame(bitmap);
        }

        private void SetupFBO()
        {
            // Nothing is reallocated while the configured size matches the current framebuffer.
            if (Width == FramebufferSize.Width && Height == FramebufferSize.Height)
                return;

            // (Re)allocate textures of the correct size:
            if (RenderTexture == null)
            {
                RenderTexture = new Texture(Width, Height) { InternalFormat = PixelInternalFormat.Rgb };
            }

            // Resizes an existing texture when Width or Height changes.
            RenderTexture.ReAlloc(Width, Height);

            // An ID of 0 means no framebuffer has been generated yet.
            if (FramebufferID == 0)
            {
                GL.GenFramebuffers(1, out FramebufferID);
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, RenderTexture.ID, 0);
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);

            FramebufferSize = new Size(Width, Height);
        }

        private void InitDrawing()
        {
            // Bind the FBO, so we can render to it, and set its dimensions:
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
            GL.Viewport(0, 0, FramebufferSize.Width, FramebufferSize.Height);

            GL.Enable(EnableCap.Blend);
            // Standard alpha blending, so the fade quad's FadeFactor alpha partly darkens what is
            // already in the texture instead of replacing it.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

            // The fade and the lines are drawn untextured, whatever texture another node left bound.
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.Disable(EnableCap.Texture2D);
            GL.Disable(EnableCap.DepthTest);
            GL.DepthMask(false);

            // setup a 2D-orthogonal projection to draw on:
            GL.MatrixMode(MatrixMode.Projection);
            // With both matrices set to identity, vertex coordinates are taken directly as -1 to 1
            // device coordinates.
            GL.LoadIdentity();

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
        }

        private void DrawImage(BitmapFrame image)
        {
            ImageTexture.Update(image);
            ImageTexture.Bind();
            GL.Enable(EnableCap.Texture2D);

            GL.Begin(BeginMode.Quads);
            // Texture coordinate (0, 0) goes to the bottom-left corner, so the whole image fills
            // the viewport.
            GL.TexCoord2(0, 0); GL.Vertex2(-1, -1);
            GL.TexCoord2(1, 0); GL.Vertex2(1, -1);
            GL.TexCoord2(1, 1); GL.Vertex2(1, 1);
            GL.TexCoord2(0, 1); GL.Vertex2(-1, 1);
            GL.End();

            GL.Disable(EnableCap.Texture2D);
            ImageTexture.Unbind();
        }

        private void DrawTransparentQuad()
        {
            GL.Begin(BeginMode.Quads);
            // Black with alpha FadeFactor; blending blends existing content toward black by that
            // fraction.
            GL.Color4(0.0f, 0.0f, 0.0f, FadeFactor);
            GL.Vertex2(-1, -1);
            GL.Vertex2(1, -1);
            GL.Vertex2(1, 1);
            GL.Vertex2(-1, 1);
            GL.End();
        }

        private unsafe void DrawLines(BitmapFrame flowFrame)
        {
            if (Positions == null)
            {
                // Points start at GridSize / 2 and step by GridSize; a 400-pixel-wide flow with
                // GridSize 8 gives (400 - 4) / 8 + 1 = 50 columns, matching i = 4, 12, ..., 396.
                var gridWidth = (flowFrame.Width - (GridSize) / 2) / GridSize;
                var gridHeight = (flowFrame.Height - (GridSize) / 2) / GridSize;
                Positions = new OpenTK.Vector2[(gridWidth + 1) * (gridHeight + 1)];

                var ix = 0;
                for (var j = GridSize >> 1; j < flowFrame.Height; j += GridSize)
                {
                    for (var i = GridSize >> 1; i < flowFrame.Width; i += GridSize)
                    {
                        Positions[ix++] = new OpenTK.Vector2(i, j);
                    }
                }
            }

            // Draw the flow lines:
            fixed (byte* pFlowFrame = &flowFrame.Data[0])
            {
                // Each pixel is taken as four packed floats, the layout checked in Process.
                var fFlowFrame = (OpenTK.Vector4*)pFlowFrame;

                GL.Enable(EnableCap.LineSmooth);
                GL.Begin(BeginMode.Lines);
                GL.Color3(LineColor);

                for (int i = 0; i < Positions.Length; i++)
                {
                    // Adding 0.5 before truncating rounds a non-negative position to the nearest
                    // pixel.
                    var x = (int)(Positions[i].X + 0.5);
                    var y = (int)(Positions[i].Y + 0.5);

                    // Points that have moved outside the flow frame are neither drawn nor advanced
                    // any further.
                    if (x >= 0 && x < flowFrame.Width && y >= 0 && y < flowFrame.Height)
                    {
                        var flow = fFlowFrame[y * flowFrame.Width + x];
                        // Maps pixel coordinates to -1..1; for example x = 200 in a 400-wide frame
                        // becomes 2 * 200 / 400 - 1 = 0.
                        var end = new OpenTK.Vector2(2 * Positions[i].X / flowFrame.Width - 1, 2 * Positions[i].Y / flowFrame.Height - 1);

                        // The point moves by this pixel's flow, so across frames each point
                        // follows the motion and the segments join into a trace.
                        Positions[i] += new OpenTK.Vector2(flow.Z, flow.W);
                        var begin = new OpenTK.Vector2(2 * Positions[i].X / flowFrame.Width - 1, 2 * Positions[i].Y / flowFrame.Height - 1);

                        GL.Vertex2(end);
                        GL.Vertex2(begin);
                    }
                }

                // Leaves the current colour white, so later drawing does not keep LineColor.
                GL.Color3(Color.White);
                GL.End();
                GL.Disable(EnableCap.LineSmooth);
            }
        }

        private void StopDrawing()
        {
            // Rendering returns to the default framebuffer, with depth writes and depth testing
            // turned back on and blending turned off, undoing InitDrawing.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthMask(true);
            GL.Disable(EnableCap.Blend);
        }
    }
}
