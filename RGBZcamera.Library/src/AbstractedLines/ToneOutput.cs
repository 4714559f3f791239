using VideoLib.OpenGL;
using System.ComponentModel;
#if M_EDITOR_ANNOTATIONS
using VideoLib.Nodes.CustomEditors;
#endif

namespace RGBZcamera.Library.AbstractedLines
{
	#if M_EDITOR_ANNOTATIONS
	[CustomPropertyGrid("OutputSelectorEditor")]
	#endif
	public enum ToneOutput
	{
		[Description("A mix of the specular, diffuse, and toon tones.")] Mixed = 0,
		[Description("Just the diffuse undertone.")] Diffuse = 1,
		[Description("Just the specular undertone.")] Specular = 2,
		[Description("Just the toon stage, before line drawing, relighting, and pointilism.")] Toon = 3,
		[Description("Normal vectors in RGB.")] Normals = 4,
		[Description("Normal vectors facing the camera (that is, visible towards the camera).")] VisibleNormals = 5,
		[Description("Alignment of vectors facing the camera.")] Alignment = 6,
		[Description("The toon stage, rendered in colour, with white specular component.")] HalfColour = 7,
		[Description("Shading using a randomised virtual point light source field.")] ToonRelighting = 8,
		[Description("The input video.")] Video = 9,
		[Description("Depth values.")] Depth = 10,
		[Description("A point cloud, outputted to file.")] Pointcloud = 11,
		[Description("Squared distance threshold.")] Distance = 12,
		[Description("The input video, lit by the diffuse tone.")] ColorTone = 13,
	}
}
