using VideoLib.OpenGL;
using System.Collections.Generic;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;

namespace RGBZcamera.Library.Hatching
{
	#if M_EDITOR_ANNOTATIONS
	[FrameProcessorNode("RGBZ/Hatching", "Depth blur", Helptext="Smooth depth, keeping depth edges.")]
	#endif
	public class DepthBlurNode : VideoLib.OpenGL.FboNode
	{
		VideoLib.OpenGL.Texture intermediateTexture;

		[Uniform, DefaultValue(10.0f)]
		[Description("Standard deviation of the Gaussian blur.")]
		[Category("Gaussian blur")]
		public float Sigma {get; set;}
		public DepthBlurNode ()
		{
			Sigma = 10;
			AddDefaultPins();
		}

		public override void Init ()
		{
			intermediateTexture = new VideoLib.OpenGL.Texture(128, 128) {Wrap = TextureWrapMode.ClampToEdge, InternalFormat = PixelInternalFormat.Rgba32f};
			programID = Utils.LinkShaders (
				Utils.CreateShaderFromResource ("Hatching.Shaders.DepthBlur.frag")
			);
			textureMap = new System.Collections.Generic.List<TextureBinding> () {
				new TextureBinding {Uniform = "inputTex", Unit = 0},
			};
			base.Init ();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			return Draw(inputs["in"]);
		}
		private TextureFrame Draw(TextureFrame texture)
		{
			intermediateTexture.ReAlloc(texture.Height, texture.Width);

			var dest = TextureFrame.CreateToMatch(texture);
			dest.Wrap = TextureWrapMode.ClampToEdge;
			dest.InternalFormat = PixelInternalFormat.Rgba32f;
			dest.Alloc();

			UpdateUniforms();


			texture.Bind();
			DrawScreenQuad(intermediateTexture);

			intermediateTexture.Bind();
			DrawScreenQuad(dest);

			intermediateTexture.Unbind();
			return dest;
		}
	}
}
