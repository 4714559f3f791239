#version 150 compatibility
// Depth-based background subtraction: pixels behind the background plane (and holes) are replaced.
uniform sampler2D colour;
uniform sampler2D points;
uniform vec4 backgroundPlane;
uniform float planeThreshold;
uniform bool showMatte;
uniform vec3 backgroundColour;
uniform int mattingTechnique;	// 0 BinaryMatte, 1 BlurredBinaryMatte, 2 DistanceSoftMatte

vec4 pointAt(sampler2D pts, ivec2 px);
bool isValid(vec4 p);
bool isForeground(vec4 plane, float threshold, vec3 p);

// Holes count as background.
bool inFront(vec4 p)
{
	return isValid(p) && isForeground(backgroundPlane, planeThreshold, p.xyz);
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	ivec2 px = ivec2(st * vec2(textureSize(points, 0)));
	float alpha;
	if (mattingTechnique == 1) {
		alpha = 0.0;
		for (int y = -2; y <= 2; y++)
			for (int x = -2; x <= 2; x++)
				alpha += inFront(pointAt(points, px + ivec2(x, y))) ? 1.0 : 0.0;
		alpha /= 25.0;
	} else if (mattingTechnique == 2) {
		vec4 p = pointAt(points, px);
		float s = dot(backgroundPlane, vec4(p.xyz, 1.0));
		alpha = isValid(p) ? clamp((s - planeThreshold) / 0.1 + 0.5, 0.0, 1.0) : 0.0;	// soft over 10 cm
	} else
		alpha = inFront(pointAt(points, px)) ? 1.0 : 0.0;
	vec4 c = texture(colour, st);
	gl_FragColor = showMatte ? vec4(vec3(alpha), 1.0) : vec4(mix(backgroundColour, c.rgb, alpha), alpha);
}
