using VideoLib.OpenGL;
using VideoLib.Frames;
using OpenTK.Graphics.OpenGL;

namespace RGBZcamera.Library.XToon
{
	/// <summary>
	/// Custom is listed first, so it takes the value zero.
	/// </summary>
	public enum Look
	{
		Custom,
		DepthSmooth,
		DiscreteLOA,
		RecedingShadows,
		DepthBlur,
		IntermediateTones,
		GreenBrown,
		BlueShift,
		PinkHue,
		DecreasingSaturation,
		SilhouetteSmoothing,
		FuzzyRendering,
		WhiteBacklight,
		PlasticHighlight,
		MetallicHighlight,
		RedHighlight,
	};
}
