/*
 * Reads each incoming texture frame back into a bitmap in TargetFormat, which is BGRA32 unless set
 * otherwise. The bitmap keeps the frame's sequence number and is pushed to "out". End-of-stream
 * frames go to PassOnEndOfStreamFrame, and processing stops there.
 */
using VideoLib.Frames;
using OpenTK;

namespace VideoLib.OpenGL
{
	public class TextureOutput : Node, IOpenGLNode
	{
		public PixelFormat TargetFormat { get; set; }

		public TextureOutput(PixelFormat targetFormat)
		{
			TargetFormat = targetFormat;

			AddInputPin("in");
			AddOutputPin("out");
		}

		public TextureOutput() : this(PixelFormat.BGRA32)
		{
		}

		public override void Process()
		{
			var srcFrame = GetInputFrame("in");

			if (PassOnEndOfStreamFrame(srcFrame))
			{
				return;
			}

			var texFrame = CastFrameTo<TextureFrame>(srcFrame);

			var bmp = texFrame.Texture.ReadFrame(TargetFormat);
			bmp.SequenceNumber = texFrame.SequenceNumber;

			// The texture frame's reference is released once its pixels are read, before the
			// bitmap is pushed.
			texFrame.RefDec();

			PushFrame(bmp);
		}

		public override string ToString()
		{
			return string.Format(@"{0}({1})", Name, TargetFormat);
		}
	}
}
