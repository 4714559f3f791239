/*
 * Enumerates the three matting techniques as fixed integer codes, zero to two.
 */
namespace RGBZcamera.Library
{
	public enum MattingTechnique
	{
		BinaryMatte = 0,
		BlurredBinaryMatte = 1,
		DistanceSoftMatte = 2,
	}
}
