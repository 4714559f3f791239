/*
 * Reprojects a point-cloud texture and a colour texture from a source camera's view into a target
 * camera's view, rendering with OpenGL into offscreen textures. Init must run first, since it
 * creates the mesh buffer IDs and the shader program that Process relies on. Each Process call
 * picks the output video size, rebuilds the mesh buffers to match the point cloud, and recomputes
 * the crop rectangle and framebuffer only when their sizes change. It then renders the cropped
 * colour image and the reprojected mesh into textures of crop size and pushes both. Crop,
 * framebuffer and matrix state are shared fields that the draw methods read without recomputing
 * them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using VideoLib.Vision;

namespace RGBZcamera.Library
{
	/// <summary>
	/// Consumes "pointsIn" and "colourIn" texture frames and emits "pointsOut" and "colourOut".
	/// Both outputs have the size of Crop.
	/// </summary>
	public class ReprojectionNode : Node, IOpenGLNode
	{
		public ExtrinsicParameters SourceExtrinsics { get; set; }
		public IntrinsicParameters SourceIntrinsics { get; set; }
		public ExtrinsicParameters TargetExtrinsics { get; set; }
		public IntrinsicParameters TargetIntrinsics { get; set; }
		public bool CropView { get; set; }
		public float CropNear { get; set; }
		public float CropFar { get; set; }
		public bool OutputVideoResolution { get; set; }
		public float SobelThreshold { get; set; }
		public float NormalThreshold { get; set; }
		public DepthCleanupMode CleanupMode { get; set; }
		
		/// <summary>
		/// Crop rectangle in VideoSize pixels with y counted from the top once flipped. Its size
		/// sets the framebuffer and output texture sizes.
		/// </summary>
		private Rectangle Crop;
		/// <summary>
		/// Point-cloud size that Crop was last computed for. It starts at 0x0, so the first
		/// non-empty point cloud always triggers a computation.
		/// </summary>
		private Size CropSize;
		private int FramebufferID;
		private int DepthRenderbufferID;
		/// <summary>
		/// Size of the current depth renderbuffer, compared against Crop.Size to decide whether the
		/// framebuffer must be rebuilt.
		/// </summary>
		private Size FramebufferSize;
		private int MeshProgramID;
		private Size VideoSize;
		private int VertexBufferID;
		private int IndexBufferID;
		private int NumVertices;
		private int NumIndices;
		
		/// <summary>
		/// Sets default thresholds and a crop depth range of 0.5 to 5. Process looks its inputs up
		/// under the pin names registered here, so the two must match.
		/// </summary>
		public ReprojectionNode()
		{
			OutputVideoResolution = true;
			SobelThreshold = 0.5f;
			NormalThreshold = 0.5f;
			CleanupMode = DepthCleanupMode.FaceNormalThresholding;
			
			CropView = true;
			CropNear = 0.5f;
			CropFar = 5.0f;
			
			AddInputPins("pointsIn", "colourIn");
			AddOutputPins("pointsOut", "colourOut");
		}
		
		public override void Init()
		{
			GL.GenBuffers(1, out VertexBufferID);
			GL.GenBuffers(1, out IndexBufferID);
			SetupDepthShaders();
		}
		
		public override void Process()
		{
            var frames = GetInputFrames();
	        // An end-of-stream frame is forwarded and no rendering happens.
	        if (PassOnEndOfStreamFrame(frames))
	            return;
			
			var textureFrames = CastFramesTo<TextureFrame>(frames);

			var pointsIn = textureFrames["pointsIn"];
			var colourIn = textureFrames["colourIn"];
			// Output resolution follows the colour input by default, or the point cloud otherwise.
			// ComputeCropFrame reads VideoSize, so VideoSize has to be set first.
			if (OutputVideoResolution)
				VideoSize = new Size(colourIn.Width, colourIn.Height);
			else
				VideoSize = new Size(pointsIn.Width, pointsIn.Height);
			// Mesh buffers are refilled every frame from the point-cloud dimensions. NumIndices
			// feeds the DrawElements count in DrawMesh.
			MeshTools.UpdateBaseMeshVertexBuffer(pointsIn.Width, pointsIn.Height, VertexBufferID, out NumVertices);
			MeshTools.UpdateBaseMeshIndexBuffer(pointsIn.Width, pointsIn.Height, IndexBufferID, out NumIndices);
			// Crop is recomputed only when the point-cloud size changes. A change in the colour
			// size alone keeps the old Crop.
			ComputeCropFrame(pointsIn);
			// Must follow ComputeCropFrame because the renderbuffer is sized from Crop.
			SetupFramebufferObject();
			
			var colourOut = DrawVideoTexture(colourIn);
			PushFrame("colourOut", colourOut);
			// The reference is released once the frame has been handed downstream.
			colourOut.RefDec();
			
			var pointsOut = DrawMesh(pointsIn);
			PushFrame("pointsOut", pointsOut);
			pointsOut.RefDec();
			
			Utils.RefDec(textureFrames);
		}

		/// <summary>
		/// Projects the eight corners of the point cloud's pixel frustum at CropNear and CropFar
		/// into the target image, then takes the inner box those corners bound. It uses the largest
		/// left-side x and the smallest right-side x, and the same for y. The crop therefore stays
		/// within the area that the point cloud covers at both depths.
		/// </summary>
		private void ComputeCropFrame(VideoFrame pointCloud)
		{
			if ((pointCloud.Width == CropSize.Width) && (pointCloud.Height == CropSize.Height))
				return;
			
			if (SourceExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of source camera not provided.");
			if (SourceIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of source camera not provided.");
			if (TargetExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of target camera not provided.");
			if (TargetIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of target camera not provided.");
			
			// Corner x and y are pixel coordinates of the point cloud. z holds the crop depth.
			int left = 0, right = pointCloud.Width - 1;
			int bottom = 0, top = pointCloud.Height - 1;
			var z3Dpoints = new Vector3[]
			{
				new Vector3(left,  bottom, CropNear),
				new Vector3(left,     top, CropNear),
				new Vector3(right, bottom, CropNear),
				new Vector3(right,    top, CropNear),
				new Vector3(left,  bottom,  CropFar),
				new Vector3(left,     top,  CropFar),
				new Vector3(right, bottom,  CropFar),
				new Vector3(right,    top,  CropFar),
			};
			// Each corner becomes a homogeneous point in the source camera frame. Select is lazy,
			// so this chain is re-evaluated each time ElementAt reads it below.
			var scene3Dpoints = z3Dpoints.Select(x => DistanceToPoint(x, SourceIntrinsics));
			var sourceInverse = Utils.ToMatrix4(SourceExtrinsics);
			sourceInverse.Invert();
			// P carries source camera coordinates into the target camera and then through the
			// target intrinsics into homogeneous image coordinates.
			var P =
				Utils.ToMatrix4(TargetIntrinsics) 
				* Utils.ToMatrix4(TargetExtrinsics)
				* sourceInverse;
			// Vector4.Transform multiplies a row vector by the matrix, so P is transposed to apply
			// it to column-vector points.
			P.Transpose();
			var target3Dpoints = scene3Dpoints.Select(x => Vector4.Transform(x, P));
			// Perspective divide by the third component gives target pixel coordinates.
			var screenCoords = target3Dpoints.Select(x => new Vector2(x.X / x.Z, x.Y / x.Z));
			
			// Indices 0,1,4,5 are the left corners (x = 0) and 2,3,6,7 the right ones. For y,
			// 0,2,4,6 are the bottom corners and 1,3,5,7 the top. For example, left projections at
			// x = 10.2 and 12.7 give minX = floor(12.7) = 12.
			int minX = (int)Math.Floor(new int[] {0, 1, 4, 5}.Select(i => screenCoords.ElementAt(i).X).Max());
			int maxX = (int)Math.Ceiling(new int[] {2, 3, 6, 7}.Select(i => screenCoords.ElementAt(i).X).Min());
			int minY = (int)Math.Floor(new int[] {0, 2, 4, 6}.Select(i => screenCoords.ElementAt(i).Y).Max());
			int maxY = (int)Math.Ceiling(new int[] {1, 3, 5, 7}.Select(i => screenCoords.ElementAt(i).Y).Min());
			
			// Flipped around x axis
			int temp = maxY;
			// With a height of 480, minY = 20 and maxY = 400 become minY = 79 and maxY = 459.
			maxY = VideoSize.Height - minY - 1;
			minY = VideoSize.Height - temp - 1;
			
			CropSize = new Size(pointCloud.Width, pointCloud.Height);
			// CropSize is stored whether or not cropping is on. With CropView off, the full video
			// frame is used.
			if (CropView)
				Crop = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
			else
				Crop = new Rectangle(0, 0, VideoSize.Width, VideoSize.Height);
		}
		
		// Back-projects point in camera space to its corresponding location in scene space.
		private Vector4 DistanceToPoint(Vector3 p, IntrinsicParameters K)
		{
			float reciprocalFx = 1.0f / K.Fx, reciprocalFy = 1.0f / K.Fy;
			// nx and ny are the ray slopes through pixel (X, Y), taken from focal lengths and
			// principal point.
			float hx = -K.Cx / K.Fx, hy = -K.Cy / K.Fy;
			float nx = reciprocalFx * p.X + hx;
			float ny = reciprocalFy * p.Y + hy;
			// p.Z is a distance along the ray, so dividing by the ray length gives z depth. For
			// example, nx = 0.75, ny = 0 and distance 5 give a length of 1.25 and a depth of 4, so
			// the point is (3, 0, 4). At the principal point, depth equals p.Z.
			float depth = p.Z / (float)Math.Sqrt(nx*nx + ny*ny + 1);
			return new Vector4(nx * depth, ny * depth, depth, 1);
		}
		
		private void SetupFramebufferObject()
		{
			// Rebuilds only when the crop size differs from the allocated one. An ID of 0 means
			// nothing has been created yet.
			if (Crop.Size == FramebufferSize)
				return;
			
			if (DepthRenderbufferID != 0)
				GL.DeleteRenderbuffers(1, ref DepthRenderbufferID);
			if (FramebufferID != 0)
				GL.DeleteFramebuffers(1, ref FramebufferID);
			
			// Only a 32-bit float depth buffer is owned here. Each draw attaches its own output
			// texture as colour attachment 0.
			GL.GenRenderbuffers(1, out DepthRenderbufferID);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, DepthRenderbufferID);
			GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent32f, Crop.Width, Crop.Height);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
			GL.GenFramebuffers(1, out FramebufferID);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferRenderbuffer(
				FramebufferTarget.Framebuffer, // 1. fbo target: GL_FRAMEBUFFER 
				FramebufferAttachment.DepthAttachment, // 2. attachment point
				RenderbufferTarget.Renderbuffer, // 3. rbo target: GL_RENDERBUFFER
				DepthRenderbufferID // 4. rbo ID
			);
			
			FramebufferSize = Crop.Size;
		}
		
		private void SetupDepthShaders()
		{
			// Links the mesh and reprojection shaders. The "coordinates" sampler is bound to
			// texture unit 0, which matches pointCloudTexture.Bind(TextureUnit.Texture0) in
			// DrawMesh.
			MeshProgramID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.Mesh.vert"),
				Utils.CreateShaderFromResource("Shaders.Reprojection.vert"),
				Utils.CreateShaderFromResource("Shaders.Reprojection.frag")
			);
			GL.UseProgram(MeshProgramID);
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "coordinates"), 0);
			GL.UseProgram(0);
		}
		
		/// <summary>
		/// Crops the colour image without reprojecting it. A quad spanning the whole video is drawn
		/// under an orthographic view limited to Crop.
		/// </summary>
		private TextureFrame DrawVideoTexture(TextureFrame videoTexture)
		{
			var frame = new TextureFrame(Crop.Width, Crop.Height)
			{
				InternalFormat = PixelInternalFormat.Rgb8,
				Wrap = TextureWrapMode.ClampToEdge,
				SequenceNumber = videoTexture.SequenceNumber
			};
			frame.Alloc();
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferTexture2D(
				FramebufferTarget.Framebuffer,
				FramebufferAttachment.ColorAttachment0,
				TextureTarget.Texture2D,
				frame.Texture,
				0);
			GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// Ortho y is bottom-up, so the top-down Crop is flipped back. With a height of 480, Y
			// = 79 and Height = 381, Bottom is 460, which gives the range 20 to 401. z = -8 lies
			// inside the near/far range of 1 to 10.
			GL.Ortho(Crop.X, Crop.Right, VideoSize.Height - Crop.Bottom, VideoSize.Height - Crop.Y, 1, 10);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			// With depth testing off, the quad ignores the depth buffer. Testing is switched back
			// on afterwards, and DrawMesh relies on that.
			GL.Disable(EnableCap.DepthTest);
			GL.Disable(EnableCap.Lighting);
			GL.Enable(EnableCap.Texture2D);
			GL.Viewport(0, 0, Crop.Width, Crop.Height);
			GL.ClearColor(Color.Black);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			videoTexture.Bind();
			GL.Begin(BeginMode.Quads);
			GL.TexCoord2(0, 0);
			GL.Vertex3(0,           0,            -8);
			GL.TexCoord2(1, 0);
			GL.Vertex3(VideoSize.Width, 0,            -8);
			GL.TexCoord2(1, 1);
			GL.Vertex3(VideoSize.Width, VideoSize.Height,  -8);
			GL.TexCoord2(0, 1);
			GL.Vertex3(0,           VideoSize.Height,  -8);
			GL.End();
			videoTexture.Unbind();
			GL.Enable(EnableCap.DepthTest);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			
			return frame;
		}
		
		private void ReprojectWorldCheckerboardCorners()
		{
			// Same target projection as SetupMeshMatrices. Negating column 2 flips the image y
			// output.
			var Ktarget = Utils.CreateCalibratedProjectionMatrix(
				VideoSize.Width, VideoSize.Height,
				Crop.X, Crop.Y, Crop.X + Crop.Width, Crop.Y + Crop.Height,
				TargetIntrinsics.Fx, TargetIntrinsics.Fy, TargetIntrinsics.Cx, TargetIntrinsics.Cy,
				0.1f, 10.0f
			);
			Ktarget.M12 *= -1.0f;
			Ktarget.M22 *= -1.0f;
			Ktarget.M32 *= -1.0f;
			Ktarget.M42 *= -1.0f;
			
			// diag(1, -1, -1, 1) flips y and z so that a camera looking down +z fits OpenGL's view
			// looking down -z.
			var Ttarget = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, Vector4.UnitW) * Utils.ToMatrix4(TargetExtrinsics);
			Ttarget.Transpose();
			
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref Ktarget);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref Ttarget);
			
			GL.Disable(EnableCap.DepthTest);
			GL.PointSize(3);
			GL.Begin(BeginMode.Points);
			// Draws an 8 by 6 grid with 0.04 spacing in the z = 0 plane, coloured by grid index.
			for (int i = 0; i < 8; ++i)
			{
				for (int j = 0; j < 6; ++j)
				{
					GL.Color3(i / 7.0f, 1.0f, j / 5.0f);
					GL.Vertex3(new Vector3(0.04f * i, 0.04f * j, 0));
				}
			}
			GL.Color3(Color.White);
			GL.End();
			GL.Enable(EnableCap.DepthTest);
		}
		
		private void ReprojectSRCheckerboardCorners()
		{
			var Ktarget = Utils.CreateCalibratedProjectionMatrix(
				VideoSize.Width, VideoSize.Height,
				Crop.X, Crop.Y, Crop.X + Crop.Width, Crop.Y + Crop.Height,
				TargetIntrinsics.Fx, TargetIntrinsics.Fy, TargetIntrinsics.Cx, TargetIntrinsics.Cy,
				0.1f, 10.0f
			);
			Ktarget.M12 *= -1.0f;
			Ktarget.M22 *= -1.0f;
			Ktarget.M32 *= -1.0f;
			Ktarget.M42 *= -1.0f;
			
			var Tsource = Utils.ToMatrix4(SourceExtrinsics);
			var Ttarget = Utils.ToMatrix4(TargetExtrinsics);
			Tsource.Invert();
			// T maps source camera coordinates into the target camera.
			var T = Ttarget * Tsource;
			var Ttransformed = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, Vector4.UnitW) * T;
			Ttransformed.Transpose();
			
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref Ktarget);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref Ttransformed);
			
			GL.Disable(EnableCap.DepthTest);
			GL.PointSize(3);
			GL.Begin(BeginMode.Points);
			// The grid points are moved by the source extrinsics first, so they enter T in source
			// camera coordinates.
			var scene = Utils.ToMatrix4(SourceExtrinsics);
			scene.Transpose();
			for (int i = 0; i < 8; ++i)
			{
				for (int j = 0; j < 6; ++j)
				{
					GL.Color3(i / 7.0f, 1.0f, j / 5.0f);
					GL.Vertex3(Vector4.Transform(new Vector4(0.04f * i, 0.04f * j, 0, 1), scene).Xyz);
				}
			}
			GL.Color3(Color.White);
			GL.End();
			GL.Enable(EnableCap.DepthTest);
		}
		
		/// <summary>
		/// Divides x and y by w.
		/// </summary>
		private static Func<Vector4, Vector2> h = x => new Vector2(x.X / x.W, x.Y / x.W);
		private unsafe void ReprojectSRPixelCheckerboardCorners(BitmapFrame distaFrame)
		{
			var Ktarget = Utils.CreateCalibratedProjectionMatrix(
				VideoSize.Width, VideoSize.Height,
				Crop.X, Crop.Y, Crop.X + Crop.Width, Crop.Y + Crop.Height,
				TargetIntrinsics.Fx, TargetIntrinsics.Fy, TargetIntrinsics.Cx, TargetIntrinsics.Cy,
				0.1f, 10.0f
			);
			Ktarget.M12 *= -1.0f;
			Ktarget.M22 *= -1.0f;
			Ktarget.M32 *= -1.0f;
			Ktarget.M42 *= -1.0f;
			
			var Tsource = Utils.ToMatrix4(SourceExtrinsics);
			var Ttarget = Utils.ToMatrix4(TargetExtrinsics);
			Tsource.Invert();
			var T = Ttarget * Tsource;
			var Ttransformed = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, Vector4.UnitW) * T;
			Ttransformed.Transpose();
			
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref Ktarget);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref Ttransformed);
			
			GL.Disable(EnableCap.DepthTest);
			GL.PointSize(1);
			GL.Begin(BeginMode.Points);
			fixed (byte* ptr = distaFrame.Data)
			{
				var distaData = (float*)ptr;
				var Tcolour = Utils.ToMatrix4(SourceExtrinsics);
				Tcolour.Transpose();
				var Kcolour = Utils.ToMatrix4(SourceIntrinsics);
				Kcolour.Transpose();
				for (int i = 0; i < 8; ++i)
				{
					for (int j = 0; j < 6; ++j)
					{
						// For each grid corner, k runs from 0 to 8. It scales w from 1.0 down to
						// 0.2 and picks pixel offsets (1 - k/3, 1 - k%3), which cover the 3x3
						// neighbourhood. For example, k = 0 gives (+1, +1), k = 4 gives (0, 0),
						// and k = 8 gives (-1, -1).
						for (int k = 0; k <=8; ++k)
						{
							var p = new Vector4(0.04f * i, 0.04f * j, 0, 1);
							var q = Vector4.Transform(p, Tcolour);
							q.W *= (1-(k/10.0f));
							var r = Vector4.Transform(q, Kcolour);
							var s = r.Xy / r.Z;
							int x = (int)(s.X + 0.5)-(k / 3) + 1;
							int y = (int)(s.Y + 0.5)-(k % 3) + 1;
							// distaFrame holds four floats per pixel in row-major order. The first
							// three are read as a point and drawn with x and y negated.
							float u = distaData[y * distaFrame.Width * 4 + x * 4 + 0];
							float v = distaData[y * distaFrame.Width * 4 + x * 4 + 1];
							float w = distaData[y * distaFrame.Width * 4 + x * 4 + 2];
							GL.Color3(i / 7.0f, 1.0f, j / 5.0f);
							GL.Vertex3(-u, -v, w);
						}
					}
				}
			}
			GL.Color3(Color.White);
			GL.End();
			GL.Enable(EnableCap.DepthTest);
		}
		
		/// <summary>
		/// SourceIntrinsics is not needed here, so it is not checked. The projection and modelview
		/// matrices loaded here apply to the DrawElements call in DrawMesh.
		/// </summary>
		private void SetupMeshMatrices()
		{
			if (SourceExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of source camera not provided.");
			if (TargetExtrinsics == null)
				throw new InvalidOperationException("Extrinsic parameters of target camera not provided.");
			if (TargetIntrinsics == null)
				throw new InvalidOperationException("Intrinsic parameters of target camera not provided.");
			
			var Ktarget = Utils.CreateCalibratedProjectionMatrix(
				VideoSize.Width, VideoSize.Height,
				Crop.X, Crop.Y, Crop.X + Crop.Width, Crop.Y + Crop.Height,
				TargetIntrinsics.Fx, TargetIntrinsics.Fy, TargetIntrinsics.Cx, TargetIntrinsics.Cy,
				0.1f, 10.0f
			);
			Ktarget.M12 *= -1.0f;
			Ktarget.M22 *= -1.0f;
			Ktarget.M32 *= -1.0f;
			Ktarget.M42 *= -1.0f;
			
			var Tsource = Utils.ToMatrix4(SourceExtrinsics);
			var Ttarget = Utils.ToMatrix4(TargetExtrinsics);
			Tsource.Invert();
			var T = Ttarget * Tsource;
			var Ttransformed = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, Vector4.UnitW) * T;
			Ttransformed.Transpose();
			
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref Ktarget);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref Ttransformed);
		}

		/// <summary>
		/// The output is a float RGBA texture of crop size. The mesh is built from the point-cloud
		/// grid, and its positions come from the bound point-cloud texture.
		/// </summary>
		private TextureFrame DrawMesh(TextureFrame pointCloudTexture)
		{
			var frame = new TextureFrame(Crop.Width, Crop.Height)
			{
				InternalFormat = PixelInternalFormat.Rgba32f,
				Wrap = TextureWrapMode.ClampToEdge,
				SequenceNumber = pointCloudTexture.SequenceNumber
			};
			frame.Alloc();

			SetupMeshMatrices();
			
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferTexture2D(
				FramebufferTarget.Framebuffer,
				FramebufferAttachment.ColorAttachment0,
				TextureTarget.Texture2D,
				frame.Texture,
				0);
			GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
			// Pixels that no triangle covers stay all 0, the hole that every later stage tests for.
			GL.ClearColor(0f, 0f, 0f, 0f);
			GL.Viewport(0, 0, Crop.Width, Crop.Height);
			// The depth buffer is cleared so that the nearest surface wins. Depth testing is on
			// because DrawVideoTexture re-enables it.
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			
			// Saving the client vertex-array state lets PopClientAttrib undo the EnableClientState
			// below.
			GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
			GL.UseProgram(MeshProgramID);
			pointCloudTexture.Bind(TextureUnit.Texture0);
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "sobelThreshold"), SobelThreshold);
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "normalThreshold"), NormalThreshold);
			// The thresholds and cleanup mode are passed to the shader each frame, so property
			// changes take effect on the next Process.
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "cleanupMode"), (int)CleanupMode);
			GL.BindBuffer(BufferTarget.ArrayBuffer, VertexBufferID);
			GL.VertexPointer(3, VertexPointerType.Float, Vector3.SizeInBytes, IntPtr.Zero);
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IndexBufferID);
			// Indices are 32-bit unsigned ints.
			GL.DrawElements(BeginMode.Triangles, NumIndices, DrawElementsType.UnsignedInt, IntPtr.Zero);
			GL.UseProgram(0);
			pointCloudTexture.Unbind();
			GL.PopClientAttrib();
			
			return frame;
		}
	}
}
