using VideoLib.OpenGL;
using System.ComponentModel;
#if M_EDITOR_ANNOTATIONS
using VideoLib.Nodes.CustomEditors;
#endif

namespace RGBZcamera.Library
{
	#if M_EDITOR_ANNOTATIONS
	[CustomPropertyGrid("EnvironmentMapEditor")]
	#endif
	public enum EnvironmentMap
	{
        /* Means "do not load an environment map". */
        None = 0,

        [Description("Basilica steps in St Peters, Rome.")] Basilica = 1,
        [Description("Beach by a building on a rock.")] Beach = 2,
        [Description("Convex glass building.")] Building = 3,
        [Description("Campus with trees.")] Campus = 4,
        [Description("Cathedral with a  beautiful dome.")] Cathedral = 5,
        [Description("Galileo's tomb.")] Galileo = 6,
        [Description("Grove in a park.")] Grove = 7,
        [Description("Kitchen.")] Kitchen = 8,
        [Description("Uffizi gallery staircase.")] Uffizi = 9,
        [Description("Virtual point light.")] PointLight = 10,
	}
}
