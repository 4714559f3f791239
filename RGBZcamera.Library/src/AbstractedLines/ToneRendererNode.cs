using System.ComponentModel;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.AbstractedLines
{
	/// <summary>
	/// Implementation of a tone renderer using a Phong illumination model
	/// with a toon-lighting (non-photorealistic) model for the diffuse component.
	/// This node is described in detail in [Raskar, 2007].
	/// </summary>
	public class ToneRendererNode : FboNode
	{
		/// <summary>
		/// The position or direction of the light source.
		/// </summary>
		[DisplayName("Light direction")]
		[Description("Position or direction of the single point light source.")]
		[UniformAttribute]
		[Category("Tone renderer")]
		public Vector3 LightDirection { get; set; }

		/// <summary>
		/// If true, indicates that LightDirection is in fact a position. If
		/// false, LightDirection is a vector.
		/// </summary>
		[Description("If set to true, will treat light position as a direction instead.")]
		[Category("Tone renderer")]
		[UniformAttribute]
		[DisplayName("Is position?")]
		public bool IsPosition { get; set; }

		/// <summary>
		/// The amount of ambient illumination.
		/// </summary>
		[UniformAttribute]
		[Description("The amount of ambient illumination to use in the diffuse and toon shaded images.")]
		[Category("Tone renderer")]
		public float Ambient { get; set; }

		/// <summary>
		/// The amount of diffuse illumination.
		/// </summary>
		[Description("The amount of diffuse illumination to use in the diffuse and toon shaded images.")]
		[UniformAttribute]
		[Category("Tone renderer")]
		public float Diffuse { get; set; }

		/// <summary>
		/// The amount of specular illumination.
		/// </summary>
		[UniformAttribute]
		[Category("Tone renderer")]
		[Description("The amount of specular illumination to use in the specular and toon shaded images.")]
		public float Specular { get; set; }
		
		/// <summary>
		/// The shininess of the object or material.
		/// </summary>
		[Category("Tone renderer")]
		[Description("The shininess of the material, the larger the more mirror-like.")]
		[UniformAttribute]
		public float Shininess { get; set; }

		/// <summary>
		/// The parameters for the toon step function, which is defined
		/// as "x + y * smoothstep(z, w, phong)".
		/// </summary>
		[UniformAttribute]
		[Category("Tone renderer")]
		[Description("The parameters of the toon step function: x + y * smoothstep(z, w, phong).")]
		public Vector4 ToonStep { get; set; }

		/// <summary>
		/// The type of tone shaded output.
		/// </summary>
		[Category("Tone renderer")]
		[DisplayName("Tone output")]
		[UniformAttribute]
		[Description("Select the output of this node.")]
		[DefaultValue(ToneOutput.Mixed)]
		public ToneOutput ToneOutput { get; set; }
		
		/// <summary>
		/// Default constructor of the illumination model.
		/// </summary>
		public ToneRendererNode()
		{
			// The default light points mostly along negative Z with a slight offset in X and Y,
			// and is treated as a direction since IsPosition is false.
			LightDirection = new Vector3(0.2f, 0.2f, -1.0f);
			IsPosition = false;
			Ambient = 0.0f;
			Diffuse = 1;
			Specular = 1;
			Shininess = 2.0f;
			// With these defaults the toon value is 0.7 + 0.3 * smoothstep(0.4, 0.6, phong), so it
			// runs from 0.7 in shadow to 1.0 in light.
			ToonStep = new Vector4(0.7f, 0.3f, 0.4f, 0.6f);
			ToneOutput = ToneOutput.Mixed;

			// Pins are found by name, so "colour" and "depth" must match the names used in the
			// texture bindings and in Draw.
			AddInputPins("colour", "depth");
			AddOutputPin("out");
		}

		/// <summary>
		/// Initializes the program object and texture bindings. Loads the shader
		/// from the assembly resource.
		/// </summary>
		public override void Init()
		{
			// create the program
			programID = Utils.LinkShaders( // load mesh shader for point light source
				Utils.CreateShaderFromResource("Shaders.Mesh.vert", ShaderType.FragmentShader),
				Utils.CreateShaderFromResource("AbstractedLines.Shaders.ToneRenderer.frag"));

			// configure each input to a certain texture location
			textureMap = new List<TextureBinding>
			{
				// first pin
				new TextureBinding { Name = "depth", Unit = 0 },

				// second pin
				new TextureBinding { Name = "colour", Unit = 1 }
			};

			// bind each input
			base.Init();
		}

		/// <summary>
		/// Applies the tone renderer to a certain depth map and colour image.
		/// </summary>
		/// <param name="inputs">The left input is a depth map, where each pixel indicates the perpendicular
		/// distance from the x,y plane. The right input is an RGB or greyscale image.</param>
		/// <returns>The tone shaded frame.</returns>
		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			// The output takes its size from the colour input, so depth and colour are expected to
			// share one resolution.
			TextureFrame output = TextureFrame.CreateToMatch(inputs["colour"]);
			// The float format keeps lit values above 1 from being clamped when specular and
			// diffuse add up.
			output.Wrap = TextureWrapMode.MirroredRepeat;
			output.InternalFormat = PixelInternalFormat.Rgba32f;
			output.Alloc();

			// output renders to the gl
			Draw(inputs, output.Texture);
			return output;
		}
	}
}
