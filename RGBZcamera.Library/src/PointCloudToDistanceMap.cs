/*
 * Copies the alpha channel of each incoming OpenGL texture into a CPU-side bitmap in the chosen
 * pixel format and pushes that bitmap on, passing end-of-stream frames through unchanged.
 */
using OpenTK.Graphics.OpenGL;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using PixelFormat = VideoLib.Frames.PixelFormat;

namespace RGBZcamera.Library
{
	public class PointCloudToDistanceMap : Node, IOpenGLNode
	{
		/// <summary>
		/// Gets or sets the <see cref="VideoLib.Frames.PixelFormat"/> of the output pin.
		/// </summary>
		public PixelFormat Format { get; set; }

		public PointCloudToDistanceMap()
		{
			Format = PixelFormat.Float;
			AddDefaultPins();
		}

		#region VideoNode implementation
		public override void Process()
		{
			var input = GetInputFrame("in");
			if (PassOnEndOfStreamFrame(input))
				return;
			var inframe = CastFrameTo<TextureFrame>(input);
			inframe.Bind();
			var bitmap = new BitmapFrame(inframe.Width, inframe.Height, Format) { SequenceNumber = inframe.SequenceNumber };
			GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
			// Only the alpha component of mip level 0 is read, so each bitmap pixel holds one
			// value; Format sets both the bitmap layout and the GL pixel type, which keeps the two
			// sizes in step.
			GL.GetTexImage(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Alpha, Utils.ToOpenGLPixelType(Format), bitmap.Data);
			inframe.Unbind();
			// The input's reference is released once its data is copied, before the bitmap goes
			// downstream.
			inframe.RefDec();
			PushFrame(bitmap);
		}
		#endregion
	}
}
