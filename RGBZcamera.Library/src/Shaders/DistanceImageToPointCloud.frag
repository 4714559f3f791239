#version 150 compatibility
// Unprojects a depth (mapType 1) or distance (mapType 0) image into a points texture:
// xyz = 3-D point in metres in the depth camera frame, w = the distance value d; 0 where d is 0.
//
// Depth unit: depth frames are Grey16 in millimetres (as the recorder writes Kinect depth).
// GL normalises 16 bits to [0,1], so the texture holds mm/65535, and value * 65.535 is metres,
// the unit of the calibration (tc), CropNear/CropFar and the later stages. distanceScale divides
// on top of that (1 for millimetre data).
uniform sampler2D inputTex;
uniform vec2 fc;
uniform vec2 cc;
uniform float distanceScale;
uniform int mapType;

const float metresPerUnit = 65.535;

void main()
{
	float d = texelFetch(inputTex, ivec2(gl_FragCoord.xy), 0).r * metresPerUnit / distanceScale;
	if (d <= 0.0)
	{
		gl_FragColor = vec4(0.0);
		return;
	}
	vec2 n = (gl_FragCoord.xy - 0.5 - cc) / fc;
	float z = mapType == 0 ? d / sqrt(dot(n, n) + 1.0) : d;
	gl_FragColor = vec4(n * z, z, d);
}
