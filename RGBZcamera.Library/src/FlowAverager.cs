/*
 * Keeps a running average of frames. Process renders the "in" and "flow" textures, together with
 * the stored previous average, through a fragment shader, pushes the result and keeps it as the
 * next previous average. With no stored average, Draw renders with Weight set to 1 for that frame.
 */
using System.Collections.Generic;
using VideoLib.Frames;
using VideoLib.OpenGL;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;

namespace RGBZcamera.Library
{
	public class FlowAverager : FboNode
	{
		[Uniform]
		[Description("Averaging weight given to the current frame")]
		public float Weight {get; set;}
		
		private TextureFrame previousAverage;
		public FlowAverager ()
		{
			Weight = 0.2f;
			AddDefaultPins();
			AddInputPin("flow");
		}
		
		public override void Process ()
		{
			var frames = GetInputFrames();
			if(PassOnEndOfStreamFrame(frames))
				return;

			var textures = CastFramesTo<TextureFrame>(frames);
			var output = Draw(textures);
			PushFrame(output);
			// The output is both pushed and kept, so only the older average is released here.
			if(previousAverage != null)
				previousAverage.RefDec();
			previousAverage = output;
			Utils.RefDec(textures);
		}
		
		
		public override void Init ()
		{
			programID = Utils.LinkShaders (
				Utils.CreateShaderFromResource ("Shaders.FlowAverager.frag")
			);
			// The "previous" binding has no pin, so Draw binds previousAverage to unit 1 itself.
			textureMap = new List<TextureBinding>{
				new TextureBinding{Pin = "in", Uniform = "current", Unit = 0},
				new TextureBinding{Pin = null, Uniform = "previous", Unit = 1},
				new TextureBinding{Pin = "flow", Uniform = "flow", Unit = 2},
			};
				base.Init ();
		}
		
		public override TextureFrame Draw (Dictionary<string, TextureFrame> inputs)
		{
			var dest = TextureFrame.CreateToMatch(inputs["in"]);
			dest.Wrap = TextureWrapMode.ClampToEdge;
			dest.Alloc ();
			if(previousAverage != null)
				previousAverage.Bind(TextureUnit.Texture1);
			
			// Weight is restored after drawing, so later frames use the configured value.
			float oldW=0;
			if(previousAverage == null)
			{
				oldW = Weight;
				Weight = 1;
			}
			Draw (inputs, dest.Texture);
			if(previousAverage == null)
			{
				Weight = oldW;
			}
			return dest;
		}
	}
}
