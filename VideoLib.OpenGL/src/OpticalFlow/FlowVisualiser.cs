using System;
using System.ComponentModel;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using VideoLib.Frames;

namespace VideoLib.OpenGL.OpticalFlow
{
	/// <summary>
	/// Builds an RGB(A) image from an RG frame (all floats) containing the x and y components of optical flow
	/// corresponding to an image pair.
	/// </summary>
	public class FlowVisualiser : Node, IOpenGLNode
	{
		/// <summary>
		/// ID of the framebuffer used for drawing.
		/// </summary>
		private int FramebufferID;

		/// <summary>
		/// Width of the frame to render.
		/// </summary>
		[Description("Width of the frame to render.")]
		public int Width { get; set; }

		/// <summary>
		/// Height of the frame to render.
		/// </summary>
		[Description("Height of the frame to render.")]
		public int Height { get; set; }
		
		/// <summary>
		/// The distance between arrows, in flow pixels.
		/// </summary>
		[Description("The distance between arrows, in flow pixels.")]
		[DefaultValue(8)]
		public int GridSize { get; set; }
		
		/// <summary>
		/// Colour of the arrows drawn.
		/// </summary>
		[Description("Colour of the arrows drawn.")]
		public System.Drawing.Color ArrowColor { get; set; }

		/// <summary>
		/// Scale the arrows by this factor.
		/// </summary>
		[Description("Scale the arrows by this factor.")]
		[DefaultValue(1f)]
		public float ArrowScale { get; set; }
		
		/// <summary>
		/// Init all values to their defaults.
		/// </summary>
		public FlowVisualiser()
		{
			Width = 400;
			Height = 300;
			GridSize = 8;
			ArrowColor = System.Drawing.Color.LightYellow;
			ArrowScale = 1f;

			AddInputPins("flow", "image");
			AddOutputPin("out");
		}

		/// <summary>
		/// Mixes the flow field image with the image that was used for generating the image.
		/// </summary>
		public override void Process()
		{
			var inputs = GetInputFrames();
			if (PassOnEndOfStreamFrame(inputs))
			{
				return;
			}

			var textures = CastFramesTo<TextureFrame>(inputs);

			BitmapFrame flowFrame = textures["flow"].Texture.ReadFrame(VideoLib.Frames.PixelFormat.FloatBGRA);

			// Use same frame buffer object for drawing always
			TextureFrame texFrame = new TextureFrame(Width, Height)
			{
				InternalFormat = PixelInternalFormat.Rgb,
				SequenceNumber = textures["image"].SequenceNumber
			};
			SetupFBO(texFrame.Texture);

			InitDrawing();
			DrawImage(textures["image"]);
			DrawArrows(flowFrame);
			StopDrawing();

			PushFrame(texFrame);

			textures["flow"].RefDec();
			textures["image"].RefDec();
			texFrame.RefDec();
		}

		private void SetupFBO(Texture renderTexture)
		{
			renderTexture.ReAlloc(Width, Height);

			if (FramebufferID == 0)
				GL.GenFramebuffers(1, out FramebufferID);

			GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, FramebufferID);
			GL.FramebufferTexture2D(
				FramebufferTarget.DrawFramebuffer,
				FramebufferAttachment.ColorAttachment0Ext,
				TextureTarget.Texture2D,
				renderTexture,
				0
			);
			GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
		}

		private void InitDrawing()
		{
			GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, FramebufferID);
			GL.Viewport(0, 0, Width, Height);
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.Enable(EnableCap.Texture2D);

			GL.Disable(EnableCap.DepthTest);
			GL.DepthMask(false);

			// Load orthographic matrices (screen space in [-1, 1]).
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
		}

		private void DrawImage(TextureFrame image)
		{
			image.Bind(TextureUnit.Texture0);

			GL.Begin(BeginMode.Quads);
			GL.TexCoord2(0, 0); GL.Vertex2(-1, -1);
			GL.TexCoord2(1, 0); GL.Vertex2(+1, -1);
			GL.TexCoord2(1, 1); GL.Vertex2(+1, +1);
			GL.TexCoord2(0, 1); GL.Vertex2(-1, +1);
			GL.End();

			image.Unbind();
		}

		unsafe private void DrawArrows(BitmapFrame flowFrame)
		{
			fixed (byte* pData = &flowFrame.Data[0])
			{
				Vector4* pFloatData = (Vector4*)pData;

				GL.Enable(EnableCap.LineSmooth);
				GL.Begin(BeginMode.Lines);

				GL.Color3(ArrowColor);

				for (int y = GridSize / 2; y < flowFrame.Height; y += GridSize)
				{
					for (int x = GridSize / 2; x < flowFrame.Width; x += GridSize)
					{
						Vector4 vector = pFloatData[y * flowFrame.Width + x];
						Vector2 start = new Vector2(
							2.0f * x / flowFrame.Width - 1.0f,
							2.0f * y / flowFrame.Height - 1.0f);
						Vector2 end = new Vector2(
							2.0f * (x - vector.X * ArrowScale) / flowFrame.Width - 1.0f,
							2.0f * (y - vector.Y * ArrowScale) / flowFrame.Height - 1.0f);

						GL.Vertex2(start);
						GL.Vertex2(end);

						float magnitude = Vector2.Subtract(start, end).LengthFast;

						if (!(magnitude * Width / 2.0f < 4.0f))
						{
							double angle = Math.Atan2(vector.Y, vector.X);
							magnitude = Math.Min(magnitude, 40f / Width);
							Vector2 endCrossFwd = new Vector2(
								end.X + magnitude / 3.0f * (float)Math.Cos(angle + Math.PI / 8.0),
								end.Y + magnitude / 3.0f * (float)Math.Sin(angle + Math.PI / 8.0));
							Vector2 endCrossBck = new Vector2(
								end.X + magnitude / 3.0f * (float)Math.Cos(angle - Math.PI / 8.0),
								end.Y + magnitude / 3.0f * (float)Math.Sin(angle - Math.PI / 8.0));
							GL.Vertex2(end);
							GL.Vertex2(endCrossFwd);
							GL.Vertex2(end);
							GL.Vertex2(endCrossBck);
						}
					}
				}

				GL.Color3(Color.White);
				GL.End();
				GL.Disable(EnableCap.LineSmooth);
			}
		}

		private void StopDrawing()
		{
			GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);
			GL.Enable(EnableCap.DepthTest);
			GL.DepthMask(true);
			GL.Disable(EnableCap.Blend);
		}
	}
}
