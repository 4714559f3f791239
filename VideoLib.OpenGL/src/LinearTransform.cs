/*
 * A GPU node that maps each channel of its "in" texture through result = Factor * input + Offset
 * in a fragment shader, rendering into a new texture shaped like the input. Init links the shader
 * and binds the input pin to texture unit 0 before the base initialisation runs. Draw then
 * allocates the output and renders into it.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.ComponentModel;

namespace VideoLib.OpenGL
{
	public class LinearTransform : FboNode
	{
		[Uniform]
		[Description("Scale factors to apply to values (result = factor * input + offset).")]
		public Vector4 Factor { get; set; }

		[Uniform]
		[Description("Offsets to apply to values (result = factor * input + offset).")]
		public Vector4 Offset { get; set; }

		public LinearTransform()
		{
			// These are identity defaults: a factor of 1 and an offset of 0 leave each channel as
			// it was, so 0.3 stays 0.3.
			Factor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
			Offset = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
			
			AddDefaultPins();
		}

		public override void Init()
		{
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.LinearTransform.frag")
			);

			textureMap = new List<TextureBinding>
			{
				new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 },
			};

			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			var source = inputs["in"];

			var target = TextureFrame.CreateToMatch(source);
			target.Alloc();
			Draw(inputs, target.Texture);

			return target;
		}
	}
}
