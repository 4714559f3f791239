using VideoLib.Frames;
#if M_EDITOR_ANNOTATIONS
using VideoLib.Nodes;
#endif
using VideoLib.Sources;

namespace RGBZcamera.Library.Config
{
	public enum SensorType
	{
		FleaSR,
		Kinect,
		Kinect2,
	};
}
