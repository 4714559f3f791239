/*
 * Wraps one fragment shader as an FboNode: Init links it and maps input pin "in" to sampler "src"
 * on unit 0, and Draw renders into a fresh texture shaped like the input, with Sigma passed as a
 * uniform.
 */
using System.Collections.Generic;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
	internal class GaussianY : FboNode
	{
		[VideoLib.OpenGL.Uniform]
		public float Sigma { get; set; }

		public GaussianY()
		{
			Sigma = 1.0f;
			AddDefaultPins();
		}

		#region FboNode implementation
		public override void Init()
		{
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.GaussianY.frag")
			);
			textureMap = new List<TextureBinding> { new TextureBinding { Pin = "in", Uniform = "src", Unit = 0 } };
			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			var outtex = TextureFrame.CreateToMatch(inputs["in"]);
			// The output is allocated before the base Draw overload renders into it.
			outtex.Alloc();
			Draw(inputs, outtex);
			return outtex;
		}
		#endregion
	}
}
