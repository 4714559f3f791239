/*
 * Draws a triangle mesh, built over the grid of the input points texture, as seen from a movable
 * virtual camera, and writes the result into a new RGBA8 texture for each frame. Init creates the
 * vertex and index buffers and the shader program once. Every frame that is not end-of-stream
 * refreshes the mesh buffers to the input's width and height, makes sure a framebuffer with a
 * matching depth buffer exists, loads fixed-function projection and modelview matrices, draws, and
 * pushes the result. The framebuffer and depth renderbuffer are reused across frames, while the
 * colour attachment is a fresh texture each time.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library
{
	/// <summary>
	/// Renders a points texture as a shaded mesh, seen from a virtual camera at <see cref="Eye"/> looking at
	/// <see cref="LookAt"/> (metres, in the colour camera's frame: x right, y down, z forward).
	/// </summary>
	public class MeshRenderer : Node, IOpenGLNode
	{
		[Category("Virtual camera")]
		[Description("Size of the rendered image.")]
		public Size Size { get; set; }

		[Category("Virtual camera")]
		[Description("Position of the virtual camera (in metres).")]
		public Vector3 Eye { get; set; }

		[Category("Virtual camera")]
		[Description("Point the virtual camera looks at (in metres).")]
		public Vector3 LookAt { get; set; }

		/// <summary>Vertical field of view of the virtual camera (in degrees).</summary>
		private const float FieldOfView = 60;

		/// <summary>
		/// FramebufferID and DepthRenderbufferID stay 0 until the first SetupFramebufferObjects
		/// call, and the nonzero checks there rely on that.
		/// </summary>
		private int FramebufferID;
		private int DepthRenderbufferID;
		/// <summary>
		/// Size the depth renderbuffer was made for. It starts as an empty size, so the first frame
		/// with a nonzero Size builds the framebuffer.
		/// </summary>
		private Size FramebufferSize;
		private int VertexBufferID;
		private int IndexBufferID;
		private int MeshProgramID;
		/// <summary>
		/// Counts come back from MeshTools for the current input size; NumIndices sets how many
		/// indices DrawElements reads.
		/// </summary>
		private int NumVertices;
		private int NumIndices;

		public MeshRenderer()
		{
			Size = new Size(640, 480);
			Eye = Vector3.Zero;
			LookAt = Vector3.UnitZ;
			AddInputPin("in");
			AddOutputPin("out");
		}

		public override void Init()
		{
			GL.GenBuffers(1, out VertexBufferID);
			GL.GenBuffers(1, out IndexBufferID);
			MeshProgramID = Utils.LinkShaders(
				Utils.CreateShaderFromResource("Shaders.Mesh.vert"),
				Utils.CreateShaderFromResource("Shaders.MeshRenderer.vert"),
				Utils.CreateShaderFromResource("Shaders.MeshRenderer.frag")
			);
			GL.UseProgram(MeshProgramID);
			// The points sampler reads texture unit 0, matching points.Bind(TextureUnit.Texture0)
			// in Process; setting a uniform needs the program bound, hence the UseProgram pair.
			GL.Uniform1(GL.GetUniformLocation(MeshProgramID, "points"), 0);
			GL.UseProgram(0);
		}

		public override void Process()
		{
			var input = GetInputFrame("in");
			// End-of-stream frames are forwarded and nothing is drawn.
			if (PassOnEndOfStreamFrame(input))
				return;
			var points = CastFrameTo<TextureFrame>(input);

			// Both buffers are refreshed from the input's width and height on every frame, so the
			// input may change size between frames.
			MeshTools.UpdateBaseMeshVertexBuffer(points.Width, points.Height, VertexBufferID, out NumVertices);
			MeshTools.UpdateBaseMeshIndexBuffer(points.Width, points.Height, IndexBufferID, out NumIndices);
			// Nearest sampling returns each texel's stored point without blending it with its
			// neighbours.
			points.Texture.Filter = TextureMagFilter.Nearest;
			points.Texture.ApplyParameters();
			SetupFramebufferObjects();

			// The output carries the input's sequence number and is attached to the framebuffer
			// below.
			var output = new TextureFrame(Size.Width, Size.Height) { InternalFormat = PixelInternalFormat.Rgba8, Wrap = TextureWrapMode.ClampToEdge, SequenceNumber = points.SequenceNumber };
			output.Alloc();

			// Camera coordinates (y down, z forward) become OpenGL eye coordinates (y up, z backward).
			var flip = new Matrix4(Vector4.UnitX, -Vector4.UnitY, -Vector4.UnitZ, Vector4.UnitW);
			// Example: the default LookAt (0, 0, 1) becomes (0, 0, -1), straight ahead in OpenGL
			// eye space, which Matrix4.LookAt then views with y up.
			var eye = Vector3.Transform(Eye, flip);
			var lookAt = Vector3.Transform(LookAt, flip);
			// With OpenTK's row-vector order, vertices given in camera coordinates pass through
			// flip first, then through the view built from the flipped eye and target.
			var modelView = flip * Matrix4.LookAt(eye, lookAt, Vector3.UnitY);
			// Texture row 0 is the image's top row, so clip-space y is flipped.
			var projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(FieldOfView), Size.Width / (float) Size.Height, 0.1f, 10) * Matrix4.CreateScale(1, -1, 1);
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref projection);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref modelView);

			// The new output texture is attached as colour, and the depth renderbuffer stays
			// attached from SetupFramebufferObjects.
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, output.Texture, 0);
			GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
			GL.ClearColor(Color.Black);
			GL.Viewport(0, 0, Size.Width, Size.Height);
			GL.Enable(EnableCap.DepthTest);
			// Clearing depth as well as colour lets the depth test start fresh for this frame.
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			// Client attributes are saved so that PopClientAttrib undoes the enabled vertex array
			// after drawing.
			GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
			GL.UseProgram(MeshProgramID);
			// Eye is sent in the colour camera's frame, not the flipped one.
			GL.Uniform3(GL.GetUniformLocation(MeshProgramID, "eye"), Eye);
			points.Bind(TextureUnit.Texture0);
			GL.BindBuffer(BufferTarget.ArrayBuffer, VertexBufferID);
			GL.VertexPointer(3, VertexPointerType.Float, Vector3.SizeInBytes, IntPtr.Zero);
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IndexBufferID);
			// Indices are 32-bit unsigned and are read from the bound element buffer, starting at
			// offset zero.
			GL.DrawElements(BeginMode.Triangles, NumIndices, DrawElementsType.UnsignedInt, IntPtr.Zero);
			GL.UseProgram(0);
			points.Unbind();
			GL.PopClientAttrib();
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

			// After pushing, this node drops its own references to the output and input frames.
			PushFrame(output);
			output.RefDec();
			points.RefDec();
		}

		private void SetupFramebufferObjects()
		{
			// The depth buffer and framebuffer are rebuilt only when Size differs from the size
			// they were made for, and the old objects are deleted first.
			if (Size == FramebufferSize)
				return;
			if (DepthRenderbufferID != 0)
				GL.DeleteRenderbuffers(1, ref DepthRenderbufferID);
			if (FramebufferID != 0)
				GL.DeleteFramebuffers(1, ref FramebufferID);
			GL.GenRenderbuffers(1, out DepthRenderbufferID);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, DepthRenderbufferID);
			// The 32-bit float depth buffer is allocated at Size, the same size as the colour
			// texture Process attaches.
			GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent32f, Size.Width, Size.Height);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
			GL.GenFramebuffers(1, out FramebufferID);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FramebufferID);
			GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, DepthRenderbufferID);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			FramebufferSize = Size;
		}
	}
}
