#version 150 compatibility
// MeshRenderer: one vertex per points-texture pixel (gl_Vertex.xy = column, row), placed at its 3-D point.
uniform sampler2D points;

vec4 pointAt(sampler2D points, ivec2 px);
bool isValid(vec4 p);
vec3 normalAt(sampler2D points, ivec2 px);

out vec3 position;
out vec3 normal;
out float valid;

void main()
{
	ivec2 px = ivec2(gl_Vertex.xy);
	vec4 p = pointAt(points, px);
	position = p.xyz;
	normal = normalAt(points, px);
	valid = isValid(p) ? 1.0 : 0.0;
	gl_Position = gl_ModelViewProjectionMatrix * vec4(p.xyz, 1.0);
}
