using OpenTK.Graphics.OpenGL;
using VideoLib.OpenGL;
using VideoLib.Frames;

namespace RGBZcamera.Library.XToon
{
	public enum AttributeMapType
	{
		/// <summary>
		/// Values start at 1, so zero matches no member.
		/// </summary>
		DepthBased = 1,
		Highlights = 2,
		DebugDepthAM = 3,
		DebugDiffuse = 4,
		DebugSpecular = 5,
	};
}
