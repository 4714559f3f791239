#version 150 compatibility
// One vertex per point (gl_Vertex.xy = column, row): the point, seen from the eye that the
// modelview matrix moves sideways.
uniform sampler2D coordinates;	// points in the colour camera's frame
uniform sampler2D video;

out vec3 vPoint;
out vec2 vTexel;
out float vValid;

vec4 pointAt(sampler2D pts, ivec2 px);
bool isValid(vec4 p);

void main()
{
	vec4 p = pointAt(coordinates, ivec2(gl_Vertex.xy));
	vValid = isValid(p) ? 1.0 : 0.0;
	// eye space is (x + deltaX, -y, -z); back to camera axes
	vPoint = (gl_ModelViewMatrix * vec4(p.xyz, 1.0)).xyz * vec3(1.0, -1.0, -1.0);
	vTexel = (gl_Vertex.xy + 0.5) * vec2(textureSize(video, 0)) / vec2(textureSize(coordinates, 0));
	gl_Position = gl_ModelViewProjectionMatrix * vec4(p.xyz, 1.0);
}
