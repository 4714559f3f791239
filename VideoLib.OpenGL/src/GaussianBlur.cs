using System.ComponentModel;
using OpenTK.Graphics.OpenGL;

namespace VideoLib.OpenGL
{
	public class GaussianBlur : FboNode
	{
		/// <summary>
		/// Standard deviation for filtering.
		/// </summary>
		[Uniform]
		[Description("Standard deviation for filtering.")]
		public float Sigma { get; set; }
		
		private Texture intermediateTexture;

		/// <summary>
		/// Constructor
		/// </summary>
		public GaussianBlur()
		{
			Sigma = 3f;
			AddDefaultPins();
		}

		/// <summary>
		/// Setup shader program and texture size.
		/// </summary>
		public override void Init()
		{
			intermediateTexture = new Texture(128, 128)
			{
				Wrap = TextureWrapMode.ClampToEdge,
			};

			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.GaussianBlur.frag")
			);

			textureMap = new System.Collections.Generic.List<TextureBinding>
			{
				new TextureBinding {Pin = "in", Uniform = "inputTex", Unit = 0},
			};
			base.Init();
		}

		/// <summary>
		/// Performs the actual gaussian blurring using a two-pass approach.
		/// </summary>
		/// <param name="inputs">Dictionary of input frames from every input pin.</param>
		/// <returns>Processed output texture frame.</returns>
		public override TextureFrame Draw(System.Collections.Generic.Dictionary<string, TextureFrame> inputs)
		{
			return Draw(inputs["in"]);
		}

		TextureFrame Draw(TextureFrame texture)
		{
			intermediateTexture.ReAlloc(texture.Height, texture.Width);

			TextureFrame outputFrame = TextureFrame.CreateToMatch(texture);
			outputFrame.Wrap = TextureWrapMode.ClampToEdge;
			outputFrame.Alloc();
			UpdateUniforms();

			// Blur horizontal
			texture.Bind(TextureUnit.Texture0);
			DrawScreenQuad(intermediateTexture);

			// Blur vertical
			intermediateTexture.Bind(TextureUnit.Texture0);
			DrawScreenQuad(outputFrame.Texture);

			intermediateTexture.Unbind();

			return outputFrame;
		}
	}
}
