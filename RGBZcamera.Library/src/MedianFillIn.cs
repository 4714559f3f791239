using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library
{
	/// <summary>
	/// Applies a median fill-in filter to the input.
	/// </summary>
	public class MedianFillIn : FboNode
	{
		/// <summary>
		/// Constructs a new median fill-in filter.
		/// </summary>
		public MedianFillIn()
		{
			// one input and one output
			this.AddDefaultPins();
		}

		/// <summary>
		/// Initializes the shader and the texture binding.
		/// </summary>
		public override void Init()
		{
			// create the program
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.MedianFillIn.frag"));

			// configure the depth input as a texture unit
			textureMap = new List<TextureBinding>
			{
				// the depth input
				new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 },
			};

			// call base class to bind the resources for each input/input
			base.Init();
		}

		/// <summary>
		/// Applies the median filter on the given input.
		/// </summary>
		/// <param name="inputs">The depth input.</param>
		/// <returns>The filtered output result.</returns>
		public override VideoLib.OpenGL.TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			// The input must already be evaluated before the filter runs.
			AssertFrameProperties(inputs, Node.FrameProps.SequenceNumber);
			
			// create an output frame that matches the input
			var output = TextureFrame.CreateToMatch(inputs["in"]);
			// The output is allocated with the input's size and format before drawing, since the
			// shader writes into this texture.
			output.Alloc();

			// draw
			this.Draw(inputs, output.Texture);
			return output;
		}
	}
}
