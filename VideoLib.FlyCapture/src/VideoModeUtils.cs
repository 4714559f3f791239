/*
 * Keeps only those entries from VideoMode's table that the camera reports as usable at the given
 * frame rate.
 */
using System.Collections.Generic;
using System.Linq;
using FlyCapture2Managed;

namespace VideoLib.FlyCapture
{
	public static class VideoModeUtils
	{
		internal static IEnumerable<VideoMode> SupportedVideoModes(this ManagedCamera camera, FrameRate frameRate)
		{
			// Each mode goes through VideoMode's implicit conversion to become the library enum
			// used in the query.
			return from x in VideoMode.GetAllVideoModes() where camera.GetVideoModeAndFrameRateInfo(x, frameRate) select x;
		}
	}
}
