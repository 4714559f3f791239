#version 150 compatibility
// MeshRenderer: grey diffuse shading under a head light at the virtual camera; triangles that touch a
// missing point or span a depth edge are dropped.
uniform vec3 eye;

in vec3 position;
in vec3 normal;
in float valid;

void main()
{
	if (valid < 0.999)
		discard;
	// Triangles that run along the original camera's rays span a depth edge: drop them.
	vec3 face = cross(dFdx(position), dFdy(position));
	if (dot(face, face) > 0.0 && abs(dot(normalize(face), normalize(-position))) < 0.2)
		discard;
	float diffuse = dot(normal, normal) > 0.0 ? abs(dot(normalize(normal), normalize(eye - position))) : 1.0;
	gl_FragColor = vec4(vec3(0.15 + 0.85 * diffuse), 1.0);
}
