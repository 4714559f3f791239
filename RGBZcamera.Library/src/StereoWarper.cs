/*
 * Renders a point-cloud grid as a triangle mesh twice, from virtual cameras shifted sideways by
 * plus and minus half the inter-ocular distance, producing left and right point-cloud and colour
 * textures. Init must run first to create the vertex and index buffers and link the shader
 * program. Each Process call sets VideoSize, rebuilds the mesh buffers, then calls
 * ComputeCropFrame, SetupFramebufferObjects and DrawMesh in that order, because each step reads
 * state the previous one stores. Crop, CropSize and FramebufferSize cache results so the crop and
 * framebuffer are rebuilt only when sizes change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using RGBZcamera.Library.Config;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Vision;

namespace RGBZcamera.Library
{
	public class StereoWarper : Node, IOpenGLNode
	{
		public ExtrinsicParameters SourceExtrinsics { get; set; }
		public IntrinsicParameters SourceIntrinsics { get; set; }
		public ExtrinsicParameters TargetExtrinsics { get; set; }
		public IntrinsicParameters TargetIntrinsics { get; set; }
		/// <summary>
		/// Sensor type of source.
		/// </summary>
		public SensorType SensorType { get; set; }
		/// <summary>
		/// Distance between virtual cameras for left and right eye (stereo baseline distance).
		/// </summary>
		[DefaultValue(0.065f)]
		[Category("Stereo settings")]
		[Description("The distance between the two virtual cameras (in metres).")]
		public float InterOcularDistance { get; set; }
		/// <summary>
		/// Distance to zero disparity plane.
		/// </summary>
		[DefaultValue(1.0f)]
		[Category("Stereo settings")]
		[Description("The distance to the screen plane or plane of zero disparity (in metres).")]
		public float ScreenDistance { get; set; }
		/// <summary>
		/// Specifies whether the video will be cropped to include only the original camera's view.
		/// </summary>
		/// <value><c>true</c> to crop; otherwise, <c>false</c>.</value>
		public bool CropView { get; set; }
		/// <summary>
		/// The near distance. Used to adjust the camera view in cropping mode.
		/// </summary>
		/// <value>The near distance.</value>
		public float CropNear { get; set; }
		/// <summary>
		/// The far distance. Used to adjust the camera view in cropping mode.
		/// </summary>
		/// <value>The far distance.</value>
		public float CropFar { get; set; }
		/// <summary>
		/// Gets or sets whether to output video frames in the colour video's resolution.
		/// </summary>
		/// <value><c>true</c> to output video frames in the colour video's resolution; <c>false</c> to output video frames in point cloud resolution.</value>
		public bool OutputVideoResolution { get; set; }
		/// <summary>
		/// Offset for reading out background texture in disocclusion regions.
		/// </summary>
		[DefaultValue(1.0f)]
		[VideoLib.OpenGL.Uniform]
		[Category("Stereo setting")]
		[Description("Offset for reading out background texture in disocclusion regions.")]
		public float Shift { get; set; }
		/// <summary>
		/// Output window in target-image pixels with a top-left origin; its size is the size of
		/// every output texture.
		/// </summary>
		private Rectangle Crop;
		/// <summary>
		/// Point-cloud size that Crop was computed for; it starts at 0x0, so the first frame always
		/// computes a crop.
		/// </summary>
		private Size CropSize;
		private int FramebufferID;
		private int DepthRenderbufferID;
		/// <summary>
		/// Size of the current depth renderbuffer, compared against Crop.Size to decide whether to
		/// rebuild it.
		/// </summary>
		private Size FramebufferSize;
		/// <summary>
		/// Input textures of the current frame, kept so DrawMesh can bind them; they are valid only
		/// until Process releases them.
		/// </summary>
		private Texture PointCloudTexture;
		private Texture VideoTexture;
		private int VertexBufferID;
		private int IndexBufferID;
		private int MeshProgramID;
		private int NumVertices;
		private int NumIndices;
		private Size VideoSize;

		public StereoWarper()
		{
			SensorType = SensorType.FleaSR;
			InterOcularDistance = 0.065f;
			ScreenDistance = 1.0f;
			Shift = 1.0f;
			OutputVideoResolution = true;
			CropView = true;
			CropNear = 0.5f;
			CropFar = 5.0f;
			AddInputPins("pointsIn", "colourIn");
			AddOutputPins("pointsOutL", "pointsOutR", "colourOutL", "colourOutR");
		}

		#region Node implementation
		public override void Init()
		{
			GL.GenBuffers(1, out VertexBufferID);
			GL.GenBuffers(1, out IndexBufferID);
			// The sampler uniforms are fixed once here: "coordinates" reads unit 0 and "video"
			// reads unit 1, which must match the units DrawMesh binds the point-cloud and colour
			// textures to.
			MeshProgramID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.Mesh.vert"),
				Utils.CreateShaderFromResource("Shaders.StereoWarper.vert"),
				Utils.CreateShaderFromResource("Shaders.StereoWarper.frag")
			);
			GL.UseProgram(MeshProgramID);
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "coordinates"), 0);
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "video"), 1);
			GL.UseProgram(0);
		}

		public override void Process()
		{
			var inputs = GetInputFrames();
			if (PassOnEndOfStreamFrame(inputs))
				return;
			var textures = CastFramesTo<TextureFrame>(inputs);
			PointCloudTexture = textures["pointsIn"];
			VideoTexture = textures["colourIn"];
			// VideoSize defines the pixel space of the target image, used for the crop, its row
			// flip and the projection.
			if (OutputVideoResolution)
				VideoSize = new Size(VideoTexture.Width, VideoTexture.Height);
			else
				VideoSize = new Size(PointCloudTexture.Width, PointCloudTexture.Height);
			MeshTools.UpdateBaseMeshVertexBuffer(PointCloudTexture.Width, PointCloudTexture.Height, VertexBufferID, out NumVertices);
			MeshTools.UpdateBaseMeshIndexBuffer(PointCloudTexture.Width, PointCloudTexture.Height, IndexBufferID, out NumIndices);
			// Nearest filtering makes sampling return exact point values instead of blends of
			// neighbouring points.
			PointCloudTexture.Filter = TextureMagFilter.Nearest;
			PointCloudTexture.ApplyParameters();
			ComputeCropFrame(PointCloudTexture);
			SetupFramebufferObjects();
			// The left view moves by +IOD/2 and the right by -IOD/2; for example, 0.065 gives
			// ±0.0325.
			var leftTextures = DrawMesh(textures["colourIn"].SequenceNumber, textures["pointsIn"].SequenceNumber, InterOcularDistance / 2);
			PushFrame("pointsOutL", leftTextures[0]);
			PushFrame("colourOutL", leftTextures[1]);
			Utils.RefDec(leftTextures);
			var rightTextures = DrawMesh(textures["colourIn"].SequenceNumber, textures["pointsIn"].SequenceNumber, -InterOcularDistance / 2);
			PushFrame("pointsOutR", rightTextures[0]);
			PushFrame("colourOutR", rightTextures[1]);
			Utils.RefDec(rightTextures);
			// The inputs are released only after both DrawMesh calls, since each draw binds
			// PointCloudTexture and VideoTexture.
			Utils.RefDec(textures);
		}
		#endregion

		private void ComputeCropFrame(Texture pointCloud)
		{
			// The crop is recomputed only when the point-cloud size changes, so later edits to
			// crop settings or calibration take effect only after a size change.
			if (pointCloud.Width == CropSize.Width && pointCloud.Height == CropSize.Height)
				return;
			if (SourceExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of source camera not provided.");
			if (SourceIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of source camera not provided.");
			if (TargetExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of target camera not provided.");
			if (TargetIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of target camera not provided.");

			var sMinX = 0;
			var sMaxX = 0;
			var sMinY = 0;
			var sMaxY = 0;
			// These are the largest pixel column and row for each sensor; any other sensor type
			// leaves all four at zero.
			switch (SensorType)
			{
				case SensorType.FleaSR:
					sMaxX = 175;
					sMaxY = 143;
					break;
				case SensorType.Kinect:
					sMaxX = 639;
					sMaxY = 479;
					break;
				case SensorType.Kinect2:
					sMaxX = 511;
					sMaxY = 423;
					break;
			}
			// Corners of the source image at the near distance (0-3) and the far distance (4-7),
			// with the distance in Z.
			var samples = new Vector3[] {
				new Vector3(sMinX, sMinY, CropNear),
				new Vector3(sMinX, sMaxY, CropNear),
				new Vector3(  sMaxX, sMinY, CropNear),
				new Vector3(  sMaxX, sMaxY, CropNear),
				new Vector3(sMinX, sMinY, CropFar),
				new Vector3(sMinX, sMaxY, CropFar),
				new Vector3(  sMaxX, sMinY, CropFar),
				new Vector3(  sMaxX, sMaxY, CropFar)
			};
			var points = samples.Select(x => DistanceToPoint(x, SourceIntrinsics));
			var cameraToWorld = SourceExtrinsics.ToMatrix4();
			cameraToWorld.Invert();
			// Source camera to world, then to the target camera, then onto target pixels, in
			// homogeneous coordinates.
			var matrix = TargetIntrinsics.ToMatrix4() * TargetExtrinsics.ToMatrix4() * cameraToWorld;
			// Vector4.Transform treats the vector as a row, so the transpose adapts the matrix to
			// that convention.
			matrix.Transpose();
			var translated = points.Select(x => Vector4.Transform(x, matrix));
			var screenCoords = translated.Select(x => new Vector2(x.X / x.Z, x.Y / x.Z));
			// Left edge is the largest X of the four left corners and right edge the smallest X of
			// the right corners, keeping only the region the source covers at both distances; rows
			// work the same way with top corners 0,2,4,6 and bottom corners 1,3,5,7.
			var minX = (int) Math.Floor(new int[] { 0, 1, 4, 5 }.Select(i => screenCoords.ElementAt(i).X).Max());
			var maxX = (int) Math.Ceiling(new int[] { 2, 3, 6, 7 }.Select(i => screenCoords.ElementAt(i).X).Min());
			var minY = (int) Math.Floor(new int[] { 0, 2, 4, 6 }.Select(i => screenCoords.ElementAt(i).Y).Max());
			var maxY = (int) Math.Ceiling(new int[] { 1, 3, 5, 7 }.Select(i => screenCoords.ElementAt(i).Y).Min());
			// Flips the rows so they count from the bottom, then swaps, so minY ends up as the top
			// row and maxY as the bottom.
			minY = VideoSize.Height - minY - 1;
			maxY = VideoSize.Height - maxY - 1;
			var t = minY;
			minY = maxY;
			maxY = t;
			CropSize = new Size(pointCloud.Width, pointCloud.Height);
			// Width and height are inclusive; for example, minX 10 and maxX 629 give a width of
			// 620.
			if (CropView)
				Crop = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
			else
				Crop = new Rectangle(0, 0, VideoSize.Width, VideoSize.Height);
		}
		
		/// <summary>
		/// Turns a pixel (X,Y) plus Euclidean distance Z into a camera-space point. Pixels map to
		/// the ray ((u-cx)/fx, (v-cy)/fy, 1), which is scaled so its length equals the distance.
		/// For example, x1=1, y1=0 and distance 2 give l=2/√2≈1.414, so the point is (1.414, 0,
		/// 1.414) with length 2.
		/// </summary>
		private Vector4 DistanceToPoint(Vector3 t, IntrinsicParameters K)
		{
			float xf = 1 / K.Fx;
			float yf = 1 / K.Fy;
			float xa = -K.Cx / K.Fx;
			float ya = -K.Cy / K.Fy;
			float x1 = xf * t.X + xa;
			float y1 = yf * t.Y + ya;
			float l = t.Z / (float) Math.Sqrt(x1 * x1 + y1 * y1 + 1);
			return new Vector4(x1 * l, y1 * l, l, 1);
		}
		
		private void SetupFramebufferObjects()
		{
			// A zero ID means nothing was created yet. Otherwise the old depth renderbuffer and
			// framebuffer are deleted before being recreated at the new crop size.
			if (Crop.Size == FramebufferSize)
				return;
			if (DepthRenderbufferID != 0)
				GL.DeleteRenderbuffers(1, ref DepthRenderbufferID);
			if (FramebufferID != 0)
				GL.DeleteFramebuffers(1, ref FramebufferID);
			GL.GenRenderbuffers(1, out DepthRenderbufferID);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, DepthRenderbufferID);
			GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent32f, Crop.Width, Crop.Height);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
			GL.GenFramebuffers(1, out FramebufferID);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, DepthRenderbufferID);
			FramebufferSize = Crop.Size;
		}

		private void SetupMeshMatrices(float deltaX)
		{
			if (TargetIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of target camera not provided.");
			// Pixel disparity at ScreenDistance: shifting the crop window by it makes points at
			// that distance land on the same output pixel in both views. For example, fx 525,
			// deltaX 0.0325 and distance 1 give 17.06, which rounds to 17; the right view gets
			// -17.
			var deltaN = (int)Math.Round(TargetIntrinsics.Fx * deltaX / ScreenDistance, MidpointRounding.AwayFromZero);
			// The frustum covers the shifted crop window in target pixels, with near and far
			// planes at 0.1 and 10.
			var projection = Utils.CreateCalibratedProjectionMatrix(VideoSize.Width, VideoSize.Height, Crop.X + deltaN, Crop.Y, Crop.X + Crop.Width + deltaN, Crop.Y + Crop.Height, TargetIntrinsics.Fx, TargetIntrinsics.Fy, TargetIntrinsics.Cx, TargetIntrinsics.Cy, 0.1f, 10);
			projection *= new Matrix4(Vector4.UnitX, -Vector4.UnitY, Vector4.UnitZ, Vector4.UnitW);
			// Negates Y and Z and translates X by deltaX, moving the scene instead of the camera.
			var modelView = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, new Vector4(deltaX, 0, 0, 1));
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref projection);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref modelView);
		}

		/// <returns>Point cloud, colour image.</returns>
		private TextureFrame[] DrawMesh(int colourSequenceNumber, int pointsSequenceNumber, float deltaX)
		{
			// Both outputs are new, crop-sized textures carrying the input sequence numbers; the
			// caller owns them and releases its reference after pushing.
			var pointCloudTexture = new TextureFrame(Crop.Width, Crop.Height) { InternalFormat = PixelInternalFormat.Rgba32f, Wrap = TextureWrapMode.ClampToEdge, SequenceNumber = pointsSequenceNumber };
			var colourTexture = new TextureFrame(Crop.Width, Crop.Height) { InternalFormat = PixelInternalFormat.Rgba8, Wrap = TextureWrapMode.ClampToEdge, SequenceNumber = colourSequenceNumber };
			pointCloudTexture.Alloc();
			colourTexture.Alloc();
			SetupMeshMatrices(deltaX);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, pointCloudTexture.Texture, 0);
			GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment1, TextureTarget.Texture2D, colourTexture.Texture, 0);
			var buffers = new DrawBuffersEnum[] { DrawBuffersEnum.ColorAttachment0, DrawBuffersEnum.ColorAttachment1 };
			// Routes fragment outputs 0 and 1 to the point-cloud and colour attachments.
			GL.DrawBuffers(2, buffers);
			GL.ClearColor(Color.Black);
			GL.Viewport(0, 0, Crop.Width, Crop.Height);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			// Saves the client vertex-array state so that enabling the vertex array here does not
			// leak to later nodes.
			GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
			GL.UseProgram(MeshProgramID);
			PointCloudTexture.Bind(TextureUnit.Texture0);
			VideoTexture.Bind(TextureUnit.Texture1);
			// Shift is set on every draw because it is a settable property.
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "shift"), Shift);
			GL.BindBuffer(BufferTarget.ArrayBuffer, VertexBufferID);
			GL.VertexPointer(3, VertexPointerType.Float, Vector3.SizeInBytes, IntPtr.Zero);
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IndexBufferID);
			GL.DrawElements(BeginMode.Triangles, NumIndices, DrawElementsType.UnsignedInt, IntPtr.Zero);
			GL.UseProgram(0);
			// Back to unit 0, which the next nodes' fixed-function texturing and plain Bind() calls use.
			GL.ActiveTexture(TextureUnit.Texture0);
			PointCloudTexture.Unbind();
			GL.PopClientAttrib();
			return new TextureFrame[] { pointCloudTexture, colourTexture };
		}
	}
}
