using VideoLib.OpenGL;
using System.ComponentModel;
using OpenTK.Graphics.OpenGL;

namespace RGBZcamera.Library.AbstractedLines
{
	public enum BlendMode
	{
		Additive = 0,
		Multicative = 1,
	};

	#if M_EDITOR_ANNOTATIONS
	[FrameProcessorNode("RGBZ/Abstracted lines", "Ridge detector", Helptext="Toon shading and ridge detection.")]
	#endif
	public class RidgeDetector : VideoLib.OpenGL.FboNode
	{
		[Description ("Width of lines to draw, in pixels."), DisplayName ("Line width"), Category ("Ridge detection"), Uniform]
		public float LineWidth {get; set;}
		[Description ("The maximum number of steps towards the ridge or valley."), DisplayName ("Steps"), Category ("Ridge detection"), DefaultValue(5), Uniform ("steps")]
		public int NumSteps {get; set;}
		[Description ("Fraction of the full distance to move towards line."), Category ("Ridge detection"), Uniform]
		public float Beta {get; set;}
		[Description ("Lower threshold on curvature for dark valleys."), DisplayName("Valleys lower threshold"), Category ("Ridge detection"), Uniform]
		public float ValleysLower {get; set;}
		[Description ("Upper threshold on curvature for dark valleys."), DisplayName("Valleys upper threshold"), Category ("Ridge detection"), Uniform]
		public float ValleysUpper {get; set;}
		[DisplayName ("Valleys alpha"), Category ("Ridge detection"), Uniform]
		public float ValleysAlpha {get; set;}
		[Description ("Lower threshold on curvature for light ridges in the diffuse tone image."), DisplayName("Ridges (diffuse) lower threshold"), Category ("Ridge detection"), Uniform]
		public float RidgesDLower {get; set;}
		[Description ("Upper threshold on curvature for light ridges in the diffuse tone image."), DisplayName("Ridges (diffuse) upper threshold"), Category ("Ridge detection"), Uniform]
		public float RidgesDUpper {get; set;}
		[DisplayName ("Ridges (diffuse) alpha"), Category ("Ridge detection"), Uniform]
		public float RidgesDAlpha {get; set;}
		[Description ("Lower threshold on curvature for light ridges in the specular tone image."), DisplayName("Ridges (specular) lower threshold"), Category ("Ridge detection"), Uniform]
		public float RidgesSLower {get; set;}
		[Description ("Upper threshold on curvature for light ridges in the specular tone image."), DisplayName("Ridges (specular) upper threshold"), Category ("Ridge detection"), Uniform]
		public float RidgesSUpper {get; set;}
		[DisplayName ("Ridges (specular) alpha"), Category ("Ridge detection"), Uniform]
		public float RidgesSAlpha {get; set;}

		[Description ("How to blend toon and video colours."), DisplayName ("Blend mode"), Category ("Output"), Uniform]
		public BlendMode BlendMode {get; set;}
		[Description ("Factor for blending between input video (0) and toon look (1)."), DisplayName ("Blend factor"), Category ("Output"), Uniform]
		public float BlendFactor {get; set;}
		[Description ("Saturation of the video colour."), DefaultValue(1.0f), Category ("Output"), Uniform]
		public float Saturation {get; set;}

		public RidgeDetector ()
		{
			LineWidth = 10;
			NumSteps = 5;
			Beta = 0.3f;
			RidgesDLower = 0.005f;
			RidgesDUpper = 0.015f;
			RidgesSLower = 0.005f;
			RidgesSUpper = 0.02f;
			ValleysLower = 0.001f;
			ValleysUpper = 0.03f;
			RidgesDAlpha = 1;
			RidgesSAlpha = 1;
			ValleysAlpha = 1;
			BlendMode = BlendMode.Multicative;
			BlendFactor = 0.5f;
			Saturation = 1.3f;

			AddDefaultPins();
			AddInputPin("video");
		}

		public override void Init ()
		{
			programID = Utils.LinkShaders (
				Utils.CreateShaderFromResource ("AbstractedLines.Shaders.RidgeDetector.frag")
			);
			textureMap = new System.Collections.Generic.List<TextureBinding> () {
				new TextureBinding {Pin = "in", Uniform = "inputTex", Unit = 0},
				new TextureBinding {Pin = "video", Uniform = "video", Unit = 1},
			};
			base.Init ();
		}


		public override TextureFrame Draw (System.Collections.Generic.Dictionary<string, TextureFrame> textures)
		{
			TextureFrame dest;
			dest = TextureFrame.CreateToMatch(textures["in"]);
			dest.Alloc();
			Draw (textures, dest);
			return dest;
		}
	}
}
