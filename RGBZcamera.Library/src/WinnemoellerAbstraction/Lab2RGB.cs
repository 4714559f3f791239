using System.Collections.Generic;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
	/// <summary>
	/// Converts the input from Lab back to RGB colour, the reverse of <see cref="RGB2Lab"/>.
	/// </summary>
	internal class Lab2RGB : FboNode
	{
		public Lab2RGB()
		{
			AddDefaultPins();
		}

		public override void Init()
		{
			// The Colours shader is linked in together with the Lab2RGB shader.
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.Colours.frag"),
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.Lab2RGB.frag")
			);
			textureMap = new List<TextureBinding> { new TextureBinding { Pin = "in", Uniform = "src", Unit = 0 } };
			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			var outtex = TextureFrame.CreateToMatch(inputs["in"]);
			outtex.Alloc();
			Draw(inputs, outtex);
			return outtex;
		}
	}
}
