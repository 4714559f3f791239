/*
 * A GPU node that blends a "source" and a "target" texture, guided by a "flow" texture, at the
 * position given by Value. The three inputs are bound to texture units 0, 1 and 2 in Init, before
 * the base initialisation runs. Draw renders into a freshly allocated texture.
 */
using System.Collections.Generic;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;

namespace VideoLib.OpenGL.OpticalFlow
{
	public class FlowMorpher : FboNode
	{
		public FlowMorpher()
		{
			// A value of 0.5 lies midway between the source (0) and the target (1).
			Value = 0.5f;

			AddInputPins("source", "target", "flow");
			AddOutputPin("out");
		}

		[Description("Value to morph between source (0) and target (1) textures.")]
		[Uniform]
		public float Value { get; set; }

		public override void Init()
		{
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("OpticalFlow.Shaders.FlowMorpher.frag")
			);

			textureMap = new List<TextureBinding>
			{
				new TextureBinding { Name = "source", Unit = 0 },
				new TextureBinding { Name = "target", Unit = 1 },
				new TextureBinding { Name = "flow", Unit = 2 },
			};

			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			var source = inputs["source"];

			// The output is sized and formatted from the source input alone.
			var target = TextureFrame.CreateToMatch(source);
			target.Alloc();
			Draw(inputs, target.Texture);

			return target;
		}
	}
}
