#version 150 compatibility
// Writes the reprojected point (target camera frame, metres) and its distance from the target
// camera. Fragments of triangles that touch a hole, or that the cleanup mode rejects, are
// discarded and stay 0 (a hole).
//   cleanupMode 0: none; 1: Sobel magnitude of distance above sobelThreshold;
//   2: face normal (from the triangle) at a grazing angle, |N.V| < normalThreshold;
//   3: the same test with the interpolated vertex normal.
uniform int cleanupMode;
uniform float sobelThreshold;
uniform float normalThreshold;

in vec3 targetPoint;
in float vertexValid;
in float sobel;
in vec3 normal;

void main()
{
	vec3 faceNormal = cross(dFdx(targetPoint), dFdy(targetPoint));
	vec3 view = normalize(-targetPoint);

	if (vertexValid < 0.5)
		discard;
	if (cleanupMode == 1 && sobel > sobelThreshold)
		discard;
	if (cleanupMode == 2 && (dot(faceNormal, faceNormal) == 0.0 || abs(dot(normalize(faceNormal), view)) < normalThreshold))
		discard;
	if (cleanupMode == 3 && (dot(normal, normal) == 0.0 || abs(dot(normalize(normal), view)) < normalThreshold))
		discard;

	gl_FragColor = vec4(targetPoint, length(targetPoint));
}
