/*
 * Pixel formats that, together with a resolution, pick a camera video mode.
 */
namespace VideoLib.FlyCapture
{
	public enum Formats
	{
		Yuv444,
		Yuv422,
		Yuv411,
		Rgb,
		Grey8,
		Grey16
	}
}
