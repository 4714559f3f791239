/*
 * Enumerates depth cleanup choices as fixed integer codes, zero to three.
 */
namespace RGBZcamera.Library
{
	public enum DepthCleanupMode
	{
		Disabled = 0,
		SobelThresholding = 1,
		FaceNormalThresholding = 2,
		PixelNormalThresholding = 3,
	}
}
