/*
 * Runs a colour-conversion fragment shader, linked with a shared colour shader, over input pin
 * "in" and writes into a float RGBA texture matching the input's size, with Saturation passed as a
 * uniform.
 */
using System.ComponentModel;
using VideoLib.OpenGL;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
	internal class RGB2Lab : FboNode
	{
		[DefaultValue(1.0f)]
		[VideoLib.OpenGL.Uniform]
		public float Saturation { get; set; }

		public RGB2Lab()
		{
			Saturation = 1.0f;
			AddDefaultPins();
		}

		#region FboNode implementation
		public override void Init()
		{
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.Colours.frag"),
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.RGB2Lab.frag")
			);
			textureMap = new List<TextureBinding> { new TextureBinding { Pin = "in", Uniform = "src", Unit = 0 } };
			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			var outtex = TextureFrame.CreateToMatch(inputs["in"]);
			// Float storage keeps negative values and values above one, which a normalized 8-bit
			// format would clamp to the 0..1 range.
			outtex.InternalFormat = PixelInternalFormat.Rgba32f;
			outtex.Alloc();
			Draw(inputs, outtex);
			return outtex;
		}
		#endregion
	}
}
