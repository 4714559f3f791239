#version 150 compatibility
// Relighter: colour (as albedo) times the irradiance at the surface normal, from nine spherical-harmonic
// coefficients per channel, or from a virtual point light. Background (by the plane test) and holes are black.
uniform sampler2D colour;
uniform sampler2D points;
uniform vec3 coefficients[9];	// L00, L1-1, L10, L11, L2-2, L2-1, L20, L21, L22
uniform int environmentMap;	// 10 = PointLight
uniform vec4 backgroundPlane;
uniform float planeThreshold;
uniform float scaleAlbedo;
uniform float rotation;	// degrees about the vertical axis
uniform bool outputMatte;

vec4 pointAt(sampler2D pts, ivec2 px);
bool isValid(vec4 p);
vec3 normalAt(sampler2D pts, ivec2 px);
bool isForeground(vec4 plane, float threshold, vec3 p);

// Irradiance for the unit normal n (y up), after Ramamoorthi and Hanrahan's quadratic form.
vec3 irradiance(vec3 n)
{
	const float c1 = 0.429043, c2 = 0.511664, c3 = 0.743125, c4 = 0.886227, c5 = 0.247708;
	return c1 * coefficients[8] * (n.x * n.x - n.y * n.y) + c3 * coefficients[6] * n.z * n.z + c4 * coefficients[0]
		- c5 * coefficients[6] + 2.0 * c1 * (coefficients[4] * n.x * n.y + coefficients[7] * n.x * n.z + coefficients[5] * n.y * n.z)
		+ 2.0 * c2 * (coefficients[3] * n.x + coefficients[1] * n.y + coefficients[2] * n.z);
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	ivec2 px = ivec2(st * vec2(textureSize(points, 0)));
	vec4 p = pointAt(points, px);
	bool foreground = isValid(p) && isForeground(backgroundPlane, planeThreshold, p.xyz);
	if (outputMatte) {
		gl_FragColor = vec4(vec3(foreground ? 1.0 : 0.0), 1.0);
		return;
	}
	if (!foreground) {
		gl_FragColor = vec4(0.0, 0.0, 0.0, 1.0);
		return;
	}
	vec3 n = normalAt(points, px);
	vec3 light;
	if (environmentMap == 10)
		light = vec3(max(dot(n, normalize(vec3(-0.5, -0.5, 0.0) - p.xyz)), 0.0));	// point light above left of the camera
	else {
		// camera frame (x right, y down, z forward) to the environment's frame (y up), then the rotation
		float a = radians(rotation);
		vec3 e = vec3(n.x, -n.y, -n.z);
		light = max(irradiance(vec3(cos(a) * e.x + sin(a) * e.z, e.y, cos(a) * e.z - sin(a) * e.x)), 0.0);
	}
	gl_FragColor = vec4(scaleAlbedo * texture(colour, st).rgb * light, 1.0);
}
