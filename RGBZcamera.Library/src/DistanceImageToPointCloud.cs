using System.ComponentModel;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Vision;

namespace RGBZcamera.Library
{
	/// <summary>
	/// Converts a depth or distance image to a point cloud using the given camera intrinsics.
	/// </summary>
	public class DistanceImageToPointCloud : FboNode
	{
		/// <summary>
		/// Stores the type of what the image will represent.
		/// </summary>
		public enum DistanceImageType
		{
			/// <summary>
			/// The distance map represents Euclidian distance of the camera look ray
			/// to the surfaces in the scene. The sensor elements close to the edge
			/// receive light with a larger angle. Hence, in a planar scene, the z-coordinate
			/// decreases towards the image sides.
			/// </summary>
			DistanceMap,

			/// <summary>
			/// This mode warps each point with respect to the optical axis. In a planar
			/// scene, the z-coordinate is constant in all parts of the image.
			/// </summary>
			DepthMap
		}

		/// <summary>
		/// Intrinsic parameters used to project a depth or distance map to 3D space.
		/// </summary>
		[Description("Intrinsic parameters used to project a depth or distance map to 3D space.")]
		public IntrinsicParameters Intrinsics { get; set; }

		/// <summary>
		/// Gets the focal point, which is provided as an OpenGL shader
		/// compatible format.
		/// </summary>
		[UniformAttribute]
		private Vector2 fc { get { return new Vector2(Intrinsics.Fx, Intrinsics.Fy); } }

		/// <summary>
		/// Gets the principal point, which is provided as an OpenGL shader
		/// compatible format.
		/// </summary>
		[UniformAttribute]
		private Vector2 cc { get { return new Vector2(Intrinsics.Cx, Intrinsics.Cy); } }

		/// <summary>
		/// Depth/distance scale factor. The distance d is scaled as: d*(1/scale);
		/// d is already in metres: depth frames are Grey16 millimetres, which the shader converts
		/// (Shaders/DistanceImageToPointCloud.frag), so the scale is 1 for them.
		/// </summary>
		[UniformAttribute]
		[Description("Depth/distance scale factor.")]
		public float DistanceScale { get; set; }

		/// <summary>
		/// Depending on the sensor, the distance may be returned in depth map style
		/// or the distance style. For the Mesa SR3000 sensor, the distance is returned
		/// as a depth map. For the SwissRanger SR4000, it appears to be range map.
		/// </summary>
		[UniformAttribute]
		[Description("The type of image: either a depth or distance map.")]
		public DistanceImageType MapType { get; set; }

		/// <summary>
		/// Constructs a new Distance- to point cloud converter.
		/// </summary>
		public DistanceImageToPointCloud()
		{
			// A scale of 1 leaves distances unchanged, since the shader uses d*(1/scale).
			DistanceScale = 1.0f;
			// Distance-map mode is the default; sensors that deliver depth maps need MapType set
			// to DepthMap.
			MapType = DistanceImageType.DistanceMap;

			AddDefaultPins();
		}

		/// <summary>
		/// Initializes the shaders.
		/// </summary>
		public override void Init()
		{
			// create the program
			programID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.DistanceImageToPointCloud.frag"));

			// configure the depth input as a texture unit
			textureMap = new List<TextureBinding>
			{
				// the depth input
				new TextureBinding { Pin = "in", Uniform = "inputTex", Unit = 0 }
			};

			// call base class to bind the resources for each input/input
			base.Init();
		}

		/// <summary>
		/// Warps the depth image/distance map to a point cloud image, where each pixel in the X-, Y- or Z-coordinate
		/// contains the unprojected X-, Y- and Z-cooridate respectively.
		/// </summary>
		/// <param name="inputs">The depth/distance map from which the point cloud
		/// will be constructed.</param>
		/// <returns>The image where each pixel contains the unprojected X-, Y- and Z-cooridate respectively.</returns>
		public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
		{
			AssertFrameProperties(inputs, Node.FrameProps.SequenceNumber);

			// The output keeps the input's size but is always Rgba32f, so coordinates are not
			// clamped to [0, 1] as they would be in an 8-bit format.
			TextureFrame output = new TextureFrame(inputs["in"].Width, inputs["in"].Height)
			{
				// 4 components, holding the X-, Y- and Z-coordinate
				InternalFormat = PixelInternalFormat.Rgba32f,
				// we want a non-aliased texture
				Filter = TextureMagFilter.Nearest,
				// silently set sequence number to parent so Draw will pass assert test later on
				SequenceNumber = inputs["in"].SequenceNumber
			};
			output.Alloc();

			// Intrinsics must be set before drawing; the fc and cc uniforms read it and throw if
			// it is null.
			Draw(inputs, output.Texture);
			return output;
		}
	}
}
