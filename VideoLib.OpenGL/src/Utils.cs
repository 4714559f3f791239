using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.Vision;
using System.Collections.Generic;
using VLPixelFormat = VideoLib.Frames.PixelFormat;
using GLPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

namespace VideoLib.OpenGL
{
	/// <summary>
	/// Collection of OpenGL utility functions.
	/// </summary>
	public static class Utils
	{
		#region Miscellaneous
		[Conditional("DEBUG")]
		public static void CheckFboStatus()
		{
			switch (GL.CheckFramebufferStatus(FramebufferTarget.FramebufferExt))
			{
				case FramebufferErrorCode.FramebufferComplete:
					return;
				case FramebufferErrorCode.FramebufferIncompleteAttachment:
					Trace.WriteLine("FBO: One or more attachment points are not framebuffer attachment complete. This could mean there’s no texture attached or the format isn’t renderable. For color textures this means the base format must be RGB or RGBA and for depth textures it must be a DEPTH_COMPONENT format. Other causes of this error are that the width or height is zero or the z-offset is out of range in case of render to volume.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteMissingAttachment:
					Trace.WriteLine("FBO: There are no attachments.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteDimensionsExt:
					Trace.WriteLine("FBO: Attachments are of different size. All attachments must have the same width and height.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteFormatsExt:
					Trace.WriteLine("FBO: The color attachments have different format. All color attachments must have the same format.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteDrawBufferExt:
					Trace.WriteLine("FBO: An attachment point referenced by GL.DrawBuffers() doesn’t have an attachment.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteReadBufferExt:
					Trace.WriteLine("FBO: The attachment point referenced by GL.ReadBuffers() doesn’t have an attachment.");
					break;
				case FramebufferErrorCode.FramebufferUnsupportedExt:
					Trace.WriteLine("FBO: This particular FBO configuration is not supported by the implementation.");
					break;
				default:
					Trace.WriteLine("FBO: Status unknown. (yes, this is really bad.)");
					break;
			}
		}
		#endregion


		#region Convert matrices and pixel formats
		/// <summary>
		/// Converts a 4x4 double precision matrix to single precision.
		/// </summary>
		/// <param name="m">Input matrix.</param>
		/// <returns>Single precision matrix.</returns>
		public static Matrix4 ToMatrix4(this Matrix4d m)
		{
			return new Matrix4(m.Row0.ToVector4(), m.Row1.ToVector4(), m.Row2.ToVector4(), m.Row3.ToVector4());
		}

		/// <summary>
		/// Converts a 4x4 single precision matrix to double precision.
		/// </summary>
		/// <param name="m">Input matrix.</param>
		/// <returns>Double precision matrix.</returns>
		public static Matrix4d ToMatrix4d(this Matrix4 m)
		{
			return new Matrix4d(m.Row0.ToVector4d(), m.Row1.ToVector4d(), m.Row2.ToVector4d(), m.Row3.ToVector4d());
		}

		/// <summary>
		/// Converts extrinsic parameters to a 4x4 OpenGL view matrix.
		/// </summary>
		/// <param name="p">ExtrinsicParameters.</param>
		/// <returns>4x4 OpenGL view matrix.</returns>
		public static Matrix4 ToMatrix4(this ExtrinsicParameters p)
		{
			return new Matrix4(p[0], p[1], p[ 2], p[ 3],
							   p[4], p[5], p[ 6], p[ 7],
							   p[8], p[9], p[10], p[11],
							   0, 0, 0, 1);
		}

		/// <summary>
		/// Converts intrinsic parameters to a 4x4 OpenGL projection matrix.
		/// </summary>
		/// <param name="p">IntrinsicParameters.</param>
		/// <returns>4x4 OpenGL projection matrix.</returns>
		public static Matrix4 ToMatrix4(this IntrinsicParameters p)
		{
			return new Matrix4(p.Fx, 0,    p.Cx, 0,
							   0,    p.Fy, p.Cy, 0,
							   0,    0,    1,    0,
							   0,    0,    0,    0);
		}

		/// <summary>
		/// Generates projection matrix using the intrinsic camera parameters.
		/// </summary>
		/// <param name="width">Width of screen.</param>
		/// <param name="height">Height of screen.</param>
		/// <param name="fx">Focal length x.</param>
		/// <param name="fy">Focal length y.</param>
		/// <param name="cx">Centre of projection x.</param>
		/// <param name="cy">Centre of projection y.</param>
		/// <param name="near">Position of near clipping plane, also clips distortions caused by first camera.</param>
		/// <param name="far">Position of far clipping plane.</param>
		/// <returns>OpenGL projection matrix.</returns>
		public static Matrix4 CreateCalibratedProjectionMatrix(int width, int height, float fx, float fy, float cx, float cy, float near, float far)
		{
			// Flip top and bottom side to heigth - cy for consistency with OpenCV-style reprojection matrix
			// Additionally, there is a half pixel shift accounting for the fact that projection and reprojection are different
			cy = height - cy - 1;

			float left = (0 - cx - 0.5f) / fx * near;
			float right = (width - cx - 0.5f) / fx * near;
			float bottom = (height - cy - 0.5f) / fy * near;
			float top = (0 - cy - 0.5f) / fy * near;

			return Matrix4.CreatePerspectiveOffCenter(left, right, top, bottom, near, far);
		}

		/// <summary>
		/// Generates projection matrix using the intrinsic camera parameters.
		/// </summary>
		/// <param name="width">Width of screen.</param>
		/// <param name="height">Height of screen.</param>
		/// <param name="x1">Top-left corner of the slice onto this screen (inclusive).</param>
		/// <param name="y1">Top-left corner of the slice onto this screen (inclusive).</param>
		/// <param name="x2">Bottom-right corner of the slice onto this screen (exclusive).</param>
		/// <param name="y2">Bottom-right corner of the slice onto this screen (exclusive).</param>
		/// <param name="fx">Focal length x.</param>
		/// <param name="fy">Focal length y.</param>
		/// <param name="cx">Centre of projection x.</param>
		/// <param name="cy">Centre of projection y.</param>
		/// <param name="near">Position of near clipping plane, also clips distortions caused by first camera.</param>
		/// <param name="far">Position of far clipping plane.</param>
		/// <returns>OpenGL projection matrix.</returns>
		public static Matrix4 CreateCalibratedProjectionMatrix(int width, int height, int x1, int y1, int x2, int y2, float fx, float fy, float cx, float cy, float near, float far)
		{
			// Flip top and bottom side to heigth - cy for consistency with OpenCV-style reprojection matrix
			cy = height - cy - 1;

			// Add half pixel shift
			float left = (x1 - cx - 0.5f) / fx * near;
			float right = (x2 - cx - 0.5f) / fx * near;
			float bottom = (y2 - cy - 0.5f) / fy * near;
			float top = (y1 - cy - 0.5f) / fy * near;

			return Matrix4.CreatePerspectiveOffCenter(left, right, top, bottom, near, far);
		}

		/// <summary>
		/// Converts a <see cref="VideoLib.Frames.PixelFormat"/> flag to the corresponding
		/// <see cref="OpenTK.Graphics.OpenGL.PixelType"/> enum.
		/// </summary>
		/// <param name="format">Pixel format (not layout) to convert.</param>
		/// <returns>The corresponding <see cref="OpenTK.Graphics.OpenGL.PixelType"/> enum.</returns>
		public static PixelType ToOpenGLPixelType(this VLPixelFormat format)
		{
			VLPixelFormat typeBits = format & VLPixelFormat.TypeMask;
			switch (typeBits)
			{
				case VLPixelFormat.Byte: return PixelType.UnsignedByte;
				case VLPixelFormat.Short: return PixelType.UnsignedShort;
				case VLPixelFormat.Int: return PixelType.UnsignedInt;
				case VLPixelFormat.Single: return PixelType.Float;
				case VLPixelFormat.Half: return PixelType.HalfFloat;
				default: throw new NotSupportedException(String.Format("Pixel datatype \"{0}\" is not supported.", typeBits));
			}
		}

		/// <summary>
		/// Converts a <see cref="VideoLib.Frames.PixelFormat"/> flag to the corresponding
		/// <see cref="OpenTK.Graphics.OpenGL.PixelFormat"/> enum.
		/// </summary>
		/// <param name="format">Pixel layout (not format) to convert.</param>
		/// <returns>The corresponding <see cref="OpenTK.Graphics.OpenGL.PixelFormat"/> enum.</returns>
		public static GLPixelFormat ToOpenGLPixelFormat(this VLPixelFormat format)
		{
			VLPixelFormat layoutBits = format & VLPixelFormat.LayoutMask;
			switch (layoutBits)
			{
				case VLPixelFormat.Grey: return GLPixelFormat.Luminance;
				case VLPixelFormat.BGR: return GLPixelFormat.Bgr;
				case VLPixelFormat.RGB: return GLPixelFormat.Rgb;
				case (VLPixelFormat.BGRA | VLPixelFormat.Alpha) & VLPixelFormat.LayoutMask: return GLPixelFormat.Bgra;
				case (VLPixelFormat.RGBA | VLPixelFormat.Alpha) & VLPixelFormat.LayoutMask: return GLPixelFormat.Rgba;
				default: throw new NotSupportedException(String.Format("Pixel layout \"{0}\" is not supported.", layoutBits));
			}
		}

		/// <summary>
		/// Converts a <seealso cref="OpenTK.Graphics.OpenGL.PixelFormat"/> enum to the corresponding
		/// <see cref="VideoLib.Frames.PixelFormat"/> flag.
		/// </summary>
		/// <param name="format">Pixel format to convert.</param>
		/// <returns>The corresponding <see cref="VideoLib.Frames.PixelFormat"/> flag.</returns>
		public static VLPixelFormat ToVideoLibPixelFormat(this GLPixelFormat format)
		{
			switch (format)
			{
				case GLPixelFormat.Bgr: return VLPixelFormat.BGR;
				case GLPixelFormat.Bgra: return VLPixelFormat.BGRA | VLPixelFormat.Alpha;
				case GLPixelFormat.Luminance: return VLPixelFormat.Grey;
				case GLPixelFormat.Rgb: return VLPixelFormat.RGB;
				case GLPixelFormat.Rgba: return VLPixelFormat.RGBA | VLPixelFormat.Alpha;
				default: throw new NotSupportedException(String.Format("Pixel format \"{0}\" is not supported.", format));
			}
		}

		/// <summary>
		/// Converts a <seealso cref="OpenTK.Graphics.OpenGL.PixelType"/> enum to the corresponding
		/// <see cref="VideoLib.Frames.PixelFormat"/> flag.
		/// </summary>
		/// <param name="type">Pixel type to convert.</param>
		/// <returns>The corresponding <see cref="VideoLib.Frames.PixelFormat"/> flag.</returns>
		public static VLPixelFormat ToVideoLibPixelFormat(this PixelType type)
		{
			switch (type)
			{
				case PixelType.Float: return VLPixelFormat.Single;
				case PixelType.UnsignedByte: return VLPixelFormat.Byte;
				case PixelType.UnsignedInt: return VLPixelFormat.Int;
				case PixelType.UnsignedShort: return VLPixelFormat.Short;
				case PixelType.HalfFloat: return VLPixelFormat.Half;
				default: throw new NotSupportedException(String.Format("Pixel type \"{0}\" is not supported.", type));
			}
		}
		#endregion


		#region Build shaders and shaderprograms
		/// <summary>
		/// Creates a shader object based on the given source code, and compiles it.
		/// </summary>
		/// <param name="shaderType">Type of shader.</param>
		/// <param name="source">Source code of shader.</param>
		/// <returns>ShaderID.</returns>
		public static int CreateShader(ShaderType shaderType, string source)
		{
			return CreateShader(shaderType, source, "unknown");
		}

		/// <summary>
		/// Creates a shader object based on the given source code, and compiles it.
		/// </summary>
		/// <param name="shaderType">Type of shader.</param>
		/// <param name="source">Source code of shader.</param>
		/// <param name="name">Name to use in error logs.</param>
		/// <returns>ShaderID.</returns>
		public static int CreateShader(ShaderType shaderType, string source, string name)
		{
			int shader = GL.CreateShader(shaderType);
			GL.ShaderSource(shader, source);
			GL.CompileShader(shader);

			int status;
			GL.GetShader(shader, ShaderParameter.CompileStatus, out status);
			if (status != (int)OpenTK.Graphics.OpenGL.Boolean.True)
				throw new ApplicationException(string.Format("In '{0}':\n{1}", name, GL.GetShaderInfoLog(shader)));

			return shader;
		}

		/// <summary>
		/// Creates a shader object using source read from an embedded resource, and compiles it.
		/// </summary>
		/// <param name="assembly">Assembly to read resource from.</param>
		/// <param name="resourceName">Resource name. We first attempt to use this name directly, if not found
		/// we attempt to prepend the assembly's name.</param>
		/// <param name="type">Type of shader.</param>
		/// <returns>ShaderID.</returns>
		public static int CreateShaderFromResource(Assembly assembly, string resourceName, ShaderType type)
		{
			string fullResourceName = resourceName;
			string text = TryReadShaderSourceFromResource(assembly, resourceName);

			if (text == null)
			{
				fullResourceName = string.Format("{0}.{1}", assembly.GetName().Name, resourceName);
				text = TryReadShaderSourceFromResource(assembly, fullResourceName);
			}

			if (text == null)
			{
				throw new ArgumentException(string.Format(
					"Embedded resource '{0}' not found (also tried '{1}').",
					resourceName, fullResourceName), "resourceName");
			}

			return CreateShader(type, text, fullResourceName);
		}

		/// <summary>
		/// Creates a shader object using source read from an embedded resource, and compiles it.
		/// </summary>
		/// <param name="resourceName">Resource name. We first attempt to use this name directly, if not found
		/// we atempt to prepend the calling assembly's name.</param>
		/// <param name="type">Type of shader.</param>
		/// <returns>ShaderID.</returns>
		public static int CreateShaderFromResource(string resourceName, ShaderType type)
		{
			return CreateShaderFromResource(Assembly.GetCallingAssembly(), resourceName, type);
		}

		/// <summary>
		/// Creates a shader object using source read from an embedded resource, and compiles it. Determines shader
		/// type from its name's extension. Use convention "MyShader.frag" for fragment, "MyShader.geom" for geometry
		/// and "MyShader.vert" for vertex shaders.
		/// </summary>
		/// <param name="resourceName">Resource name. We first attempt to use this name directly, if not found
		/// we atempt to prepend the calling assembly's name.</param>
		/// <returns>ShaderID.</returns>
		public static int CreateShaderFromResource(string resourceName)
		{
			return CreateShaderFromResource(Assembly.GetCallingAssembly(), resourceName, GuessShaderType(resourceName));
		}

		private static ShaderType GuessShaderType(string resourceName)
		{
			if (resourceName.ToLower().EndsWith(".frag"))
				return ShaderType.FragmentShader;
			else if (resourceName.ToLower().EndsWith(".geom"))
				return ShaderType.GeometryShader;
			else if (resourceName.ToLower().EndsWith(".vert"))
				return ShaderType.VertexShader;
			else
				throw new ArgumentException("Shader type cannot be guessed from name. Use .frag, .geom or .vert extensions.");
		}

		/// <summary>
		/// Attaches and links the given shaders together in a pre-allocated program.
		/// </summary>
		/// <param name="program">Program ID.</param>
		/// <param name="shaders">Shader IDs of the shaders to attach and link together.</param>
		/// <returns>Program ID.</returns>
		public static int LinkShaderProgram(int program, params int[] shaders)
		{
			foreach (int shader in shaders)
			{
				GL.AttachShader(program, shader);
			}
			GL.LinkProgram(program);

			int status;
			GL.GetProgram(program, ProgramParameter.LinkStatus, out status);
			if (status != (int)OpenTK.Graphics.OpenGL.Boolean.True)
				throw new ApplicationException(GL.GetProgramInfoLog(program));

			return program;
		}

		/// <summary>
		/// Creates a program, then attaches and links the given shaders together.
		/// </summary>
		/// <param name="shaders">Shader IDs of the shaders to attach and link together.</param>
		/// <returns>Program ID.</returns>
		public static int LinkShaders(params int[] shaders)
		{
			int program = GL.CreateProgram();
			LinkShaderProgram(program, shaders);
			return program;
		}

		/// <summary>
		/// Attempts to read shader source code from an embedded resource.
		/// </summary>
		/// <param name="assembly">Assembly that contains the resource.</param>
		/// <param name="resourceName">Name of the resource to use.</param>
		/// <returns>Shader source code, or NULL if resource was not found.</returns>
		public static string TryReadShaderSourceFromResource(Assembly assembly, string resourceName)
		{
			Stream data = assembly.GetManifestResourceStream(resourceName);
			if (data == null)
				return null;

			StreamReader reader = new StreamReader(data);
			string text = reader.ReadToEnd();
			reader.Dispose();
			return text;
		}

		/// <summary>
		/// Uploads a BitmapFrame to a texture.
		/// </summary>
		/// <param name="bitmap">Frame data to use.</param>
		/// <returns>TextureID.</returns>
		public static int CreateTexture(this BitmapFrame bitmap)
		{
			var tex = new Texture(bitmap.Width, bitmap.Height);
			return tex.Create(bitmap);
		}

		/// <summary>
		/// Decrement all ref counters of a collection of texture frames.
		/// </summary>
		/// <param name="textures">Textures to dec ref on.</param>
		public static void RefDec(this Dictionary<string, TextureFrame> textures)
		{
			foreach (var v in textures)
				v.Value.RefDec();
		}

		/// <summary>
		/// Decrement all ref counters of a collection of texture frames.
		/// </summary>
		/// <param name="textures">Textures to dec ref on.</param>
		public static void RefDec(this IEnumerable<TextureFrame> textures)
		{
			foreach (var v in textures)
				v.RefDec();
		}

		/// <summary>
		/// Unbinds all textures.
		/// </summary>
		/// <param name="textures">Textures to unbind.</param>
		public static void Unbind(this Dictionary<string, TextureFrame> textures)
		{
			foreach (var v in textures)
				v.Value.Unbind();
		}

		/// <summary>
		/// Unbinds all textures.
		/// </summary>
		/// <param name="textures">Textures to unbind.</param>
		public static void Unbind(this IEnumerable<TextureFrame> textures)
		{
			foreach (var v in textures)
				v.Unbind();
		}
		#endregion


		#region Vector conversion
		/// <summary>
		/// Converts a vector2 to a float[].
		/// </summary>
		/// <param name="v">Vector to convert.</param>
		/// <returns>float[] containing the vector.</returns>
		public static float[] ToFloatArray(this Vector2 v)
		{
			return new float[2] { v.X, v.Y };
		}

		/// <summary>
		/// Converts a vector3 to a float[].
		/// </summary>
		/// <param name="v">Vector to convert.</param>
		/// <returns>float[] containing the vector.</returns>
		public static float[] ToFloatArray(this Vector3 v)
		{
			return new float[3] { v.X, v.Y, v.Z };
		}

		/// <summary>
		/// Converts a vector4 to a float[].
		/// </summary>
		/// <param name="v">Vector to convert.</param>
		/// <returns>float[] containing the vector.</returns>
		public static float[] ToFloatArray(this Vector4 v)
		{
			return new float[4] { v.X, v.Y, v.Z, v.W };
		}

		/// <summary>
		/// Converts a float[] to a vector2.
		/// </summary>
		/// <param name="v">Array to convert.</param>
		/// <returns>vector with values from the array.</returns>
		public static Vector2 ToVector2(this float[] v)
		{
			if (v.Length != 2)
				throw new ArgumentException("Float array must have length 2.", "v");

			return new Vector2(v[0], v[1]);
		}

		/// <summary>
		/// Convers a Vector2d to its single precision floating point equivalent.
		/// </summary>
		/// <param name="v">Vector to convert.</param>
		/// <returns>Single precision vector.</returns>
		public static Vector2 ToVector2(this Vector2d v)
		{
			return new Vector2((float)v.X, (float)v.Y);
		}

		/// <summary>
		/// Converts a Vector2 to a Vector2d.
		/// </summary>
		/// <param name="v">Vector2 to convert.</param>
		/// <returns>Same vector with float really stored as double.</returns>
		public static Vector2d ToVector2d(this Vector2 v)
		{
			return new Vector2d(v.X, v.Y);
		}

		/// <summary>
		/// Converts a float[] to a vector3.
		/// </summary>
		/// <param name="v">Array to convert.</param>
		/// <returns>vector with values from the array.</returns>
		public static Vector3 ToVector3(this float[] v)
		{
			if (v.Length != 3)
				throw new ArgumentException("Float array must have length 3.", "v");

			return new Vector3(v[0], v[1], v[2]);
		}

		/// <summary>
		/// Convers a Vector3d to its single precision floating point equivalent.
		/// </summary>
		/// <param name="v">Vector to convert.</param>
		/// <returns>Single precision vector.</returns>
		public static Vector3 ToVector3(this Vector3d v)
		{
			return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
		}

		/// <summary>
		/// Converts a Vector3 to a Vector3d.
		/// </summary>
		/// <param name="v">Vector3 to convert.</param>
		/// <returns>Same vector with float really stored as double.</returns>
		public static Vector3d ToVector3d(this Vector3 v)
		{
			return new Vector3d(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Converts a float[] to a vector4.
		/// </summary>
		/// <param name="v">Array to convert.</param>
		/// <returns>vector with values from the array.</returns>
		public static Vector4 ToVector4(this float[] v)
		{
			if (v.Length != 4)
				throw new ArgumentException("Float array must have length 4.", "v");

			return new Vector4(v[0], v[1], v[2], v[3]);
		}

		/// <summary>
		/// Converts from a double point 4D vector to single float.
		/// </summary>
		/// <param name="v">Double-point vector.</param>
		/// <returns>Single-point float OpenTK vector.</returns>
		public static Vector4 ToVector4(this Vector4d v)
		{
			return new Vector4((float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
		}

		/// <summary>
		/// Converts a Vector4 to a Vector4d.
		/// </summary>
		/// <param name="v">Vector4 to convert.</param>
		/// <returns>Same vector with float really stored as double.</returns>
		public static Vector4d ToVector4d(this Vector4 v)
		{
			return new Vector4d(v.X, v.Y, v.Z, v.W);
		}
		#endregion
	}
}
