#version 150 compatibility
// One vertex per sprite (position in pixels): stroke colour, orientation and opacity.
uniform sampler2D colour;
uniform sampler2D points;	// orientation source: depth points (inputMode 2, 3) or colour (4)
uniform float targetCoverage;
uniform float intensityAdjust;
uniform vec4 backgroundPlane;
uniform float planeThreshold;
uniform int blackOrWhite;
uniform float attenuationFactor;
uniform vec3 lightDirection;
uniform float jitterPosition;
uniform float jitterRotation;
uniform int inputMode;

out vec2 vPosition;
out vec4 vColour;
out float vAngle;

vec4 pointAt(sampler2D pts, ivec2 px);
vec3 normalAt(sampler2D pts, ivec2 px);
bool isValid(vec4 p);
bool isForeground(vec4 plane, float threshold, vec3 p);

float hash(vec2 v)
{
	return fract(sin(dot(v, vec2(12.9898, 78.233))) * 43758.5453);
}

void main()
{
	ivec2 px = ivec2(gl_Vertex.xy);
	vec3 c = texelFetch(colour, clamp(px, ivec2(0), textureSize(colour, 0) - 1), 0).rgb;
	float luminance = dot(c, vec3(0.299, 0.587, 0.114));

	// Strokes run along the isophotes, across the gradient of depth or intensity.
	float l = 0.0, r = 0.0, u = 0.0, d = 0.0;
	if (inputMode == 4) {
		vec3 w = vec3(0.299, 0.587, 0.114);
		l = dot(pointAt(points, px - ivec2(1, 0)).rgb, w); r = dot(pointAt(points, px + ivec2(1, 0)).rgb, w);
		u = dot(pointAt(points, px - ivec2(0, 1)).rgb, w); d = dot(pointAt(points, px + ivec2(0, 1)).rgb, w);
	} else {
		l = pointAt(points, px - ivec2(1, 0)).z; r = pointAt(points, px + ivec2(1, 0)).z;
		u = pointAt(points, px - ivec2(0, 1)).z; d = pointAt(points, px + ivec2(0, 1)).z;
	}
	vec2 gradient = vec2(r - l, d - u);
	float angle = dot(gradient, gradient) > 1e-10 ? atan(gradient.y, gradient.x) + 1.5707963 : 0.7853982;
	angle += radians(jitterRotation) * (2.0 * hash(gl_Vertex.xy + 0.5) - 1.0);

	// Each pixel is covered by about k strokes; on white paper their opacity makes the paper
	// show through as the intensity, on black paper the strokes add up to the colour.
	float k = max(intensityAdjust * targetCoverage * 0.25, 1.0);
	float alpha = blackOrWhite == 1 ? 1.0 - pow(luminance, 1.0 / k) : 1.0 / k;
	if (inputMode != 4) {
		vec4 p = pointAt(points, px);
		if (!(isValid(p) && isForeground(backgroundPlane, planeThreshold, p.xyz))) alpha = 0.0;
		alpha *= 1.0 - attenuationFactor * max(dot(normalAt(points, px), normalize(lightDirection)), 0.0);
	}

	vPosition = gl_Vertex.xy + 0.5 + jitterPosition * (2.0 * vec2(hash(gl_Vertex.xy), hash(gl_Vertex.yx)) - 1.0);
	vColour = vec4(blackOrWhite == 1 ? c * 0.3 : c, clamp(alpha, 0.0, 1.0));
	vAngle = angle;
	gl_Position = gl_ModelViewProjectionMatrix * vec4(vPosition, 0.0, 1.0);
}
