/*
 * Relights the colour input using the points input and draws through a shader program linked from
 * two resources into a new frame that matches the colour input. The lighting is 27 floats, nine
 * RGB coefficient triplets. Draw takes them from the static table when EnvironmentMap names a
 * stored map, and from LightingCoefficients otherwise. It uploads them as the coefficients uniform
 * and then lets the base class draw.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library
{
	/// <summary>
	/// <c>Relighter</c> is an <see cref="FboNode"/> that relights the colour image, using normals from the points, under an
	/// irradiance environment map (nine spherical-harmonic coefficients per colour channel) or a virtual point light.
	/// </summary>
	public class Relighter : FboNode
	{
		/// <summary>
		/// Irradiance coefficients L00, L1-1, L10, L11, L2-2, L2-1, L20, L21, L22 (RGB each) of the named maps, in a frame
		/// whose y axis points up.
		/// </summary>
		private static readonly Dictionary<EnvironmentMap, float[]> Coefficients = new Dictionary<EnvironmentMap, float[]>
		{
			{ EnvironmentMap.Basilica, new[] { .36f,.26f,.23f, .18f,.14f,.13f, -.02f,-.01f,-.00f, .03f,.02f,-.00f, .02f,.01f,-.00f, -.05f,-.03f,-.01f, -.09f,-.08f,-.07f, .01f,.00f,.00f, -.08f,-.06f,.00f } },
			{ EnvironmentMap.Beach, new[] { .68f,.69f,.70f, .32f,.37f,.44f, -.17f,-.17f,-.17f, -.45f,-.42f,-.34f, -.17f,-.17f,-.15f, -.08f,-.09f,-.10f, -.03f,-.02f,-.01f, .16f,.14f,.10f, .37f,.31f,.20f } },
			{ EnvironmentMap.Building, new[] { .32f,.36f,.38f, .37f,.41f,.45f, -.01f,-.01f,-.01f, -.10f,-.12f,-.12f, -.13f,-.15f,-.17f, -.01f,-.02f,.02f, -.07f,-.08f,-.09f, .02f,.03f,.03f, -.29f,-.32f,-.36f } },
			{ EnvironmentMap.Campus, new[] { .79f,.94f,.98f, .44f,.56f,.70f, -.10f,-.18f,-.27f, .45f,.38f,.20f, .18f,.14f,.05f, -.14f,-.22f,-.31f, -.39f,-.40f,-.36f, .09f,.07f,.04f, .67f,.67f,.52f } },
			{ EnvironmentMap.Cathedral, new[] { .79f,.44f,.54f, .39f,.35f,.60f, -.34f,-.18f,-.27f, -.29f,-.06f,.01f, -.11f,-.05f,-.12f, -.26f,-.22f,-.47f, -.16f,-.09f,-.15f, .56f,.21f,.14f, .21f,-.05f,-.30f } },
			{ EnvironmentMap.Galileo, new[] { 1.04f,.76f,.71f, .44f,.34f,.34f, -.22f,-.18f,-.17f, .71f,.54f,.56f, .64f,.50f,.52f, -.12f,-.09f,-.08f, -.37f,-.28f,-.29f, -.17f,-.13f,-.13f, .55f,.42f,.42f } },
			{ EnvironmentMap.Grove, new[] { .38f,.43f,.45f, .29f,.36f,.41f, .04f,.03f,.01f, -.10f,-.10f,-.09f, -.06f,-.06f,-.04f, .01f,-.01f,-.05f, -.09f,-.13f,-.15f, -.06f,-.05f,-.04f, .02f,-.00f,-.05f } },
			{ EnvironmentMap.Kitchen, new[] { .64f,.67f,.73f, .28f,.32f,.33f, .42f,.60f,.77f, -.05f,-.04f,-.02f, -.10f,-.08f,-.05f, .25f,.39f,.53f, .38f,.54f,.71f, .06f,.01f,-.02f, -.03f,-.02f,-.03f } },
			{ EnvironmentMap.Uffizi, new[] { .32f,.31f,.35f, .37f,.37f,.43f, .00f,.00f,.00f, -.01f,-.01f,-.01f, -.02f,-.02f,-.03f, -.01f,-.01f,-.01f, -.28f,-.28f,-.32f, .00f,.00f,.00f, -.24f,-.24f,-.28f } },
		};

		/// <summary>
		/// The default (0, 0, -1, 1) describes the plane z = 1.
		/// </summary>
		[Description("Background plane equation for background subtraction (Xx+Yy+Zy+W=0).")]
		[Uniform]
		[Category("Background")]
		public Vector4 BackgroundPlane { get; set; }

		/// <summary>
		/// DefaultValue only informs property editors; the constructor is what actually sets
		/// negative infinity.
		/// </summary>
		[Uniform]
		[Description("Threshold for background segmentation.")]
		[Category("Background")]
		[DefaultValue(float.NegativeInfinity)]
		public float PlaneThreshold { get; set; }

		/// <summary>
		/// None has no entry in the Coefficients table, so Draw falls back to LightingCoefficients.
		/// </summary>
		[Uniform]
		[Category("Relighting")]
		[Description("The environment map that lights the scene (None uses the lighting coefficients).")]
		public EnvironmentMap EnvironmentMap { get; set; }

		/// <summary>
		/// This property is not marked as a uniform, and Draw uploads it itself. Shorter arrays are
		/// padded with zeros, and longer ones are cut to 27 values.
		/// </summary>
		[Category("Relighting")]
		[Description("27 irradiance coefficients (L00 to L22, RGB each), used when no environment map is chosen.")]
		public float[] LightingCoefficients { get; set; }

		[Uniform]
		[Category("Relighting")]
		[DefaultValue(1.0f)]
		[Description("Factor applied to the albedo (the input colour).")]
		public float ScaleAlbedo { get; set; }

		[Uniform]
		[Category("Relighting")]
		[DefaultValue(0.0f)]
		[Description("Rotation of the environment about the vertical axis (in degrees).")]
		public float Rotation { get; set; }

		[Uniform]
		[Category("Relighting")]
		[DefaultValue(false)]
		[Description("Output the foreground matte instead of the relit image.")]
		public bool OutputMatte { get; set; }

		public Relighter()
		{
			BackgroundPlane = new Vector4(0, 0, -1, 1);
			PlaneThreshold = float.NegativeInfinity;
			EnvironmentMap = EnvironmentMap.None;
			// L00 = 1 / 0.886227 gives an irradiance of 1 everywhere, so the colour passes unchanged.
			LightingCoefficients = new float[27];
			LightingCoefficients[0] = LightingCoefficients[1] = LightingCoefficients[2] = 1.128379f;
			ScaleAlbedo = 1.0f;
			// Draw looks up the "colour" input, and both pin names match the texture bindings set
			// in Init.
			AddInputPins("colour", "points");
			AddOutputPin("out");
		}

		public override void Init()
		{
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.Mesh.vert", ShaderType.FragmentShader),
				Utils.CreateShaderFromResource("Shaders.Relighter.frag")
			);
			// Units 0 and 1 hold the colour and points textures respectively.
			textureMap = new List<TextureBinding>
				{new TextureBinding {Name = "colour", Unit = 0}, new TextureBinding {Name = "points", Unit = 1}};

			base.Init();
		}

		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			AssertFrameProperties(inputs, FrameProps.Width | FrameProps.Height);
			// The output copies the colour input's size and format, and it is allocated before the
			// draw writes into it.
			TextureFrame outFrame = TextureFrame.CreateToMatch(inputs["colour"]);
			outFrame.Alloc();

			float[] coefficients;
			// TryGetValue fails for None and for any map without a table entry, which selects the
			// user's coefficients.
			if (!Coefficients.TryGetValue(EnvironmentMap, out coefficients))
				coefficients = LightingCoefficients;
			// The program must be current for the Uniform3 call below to reach it.
			GL.UseProgram(programID);
			// Example: a 9-float array becomes those 9 values followed by 18 zeros, so only L00,
			// L1-1 and L10 are nonzero. The result is always 27 floats, uploaded as nine vec3
			// values.
			GL.Uniform3(GL.GetUniformLocation(programID, "coefficients"), 9, coefficients.Concat(new float[27]).Take(27).ToArray());
			Draw(inputs, outFrame.Texture);
			return outFrame;
		}
	}
}
