#version 150 compatibility
// Moves each grid vertex (gl_Vertex.xy = pixel of the source points texture) to its 3-D point and
// projects it into the target camera. The matrices are ReprojectionNode's: the modelview takes
// source camera points into the target's GL eye space (y and z flipped).

// from Shaders.Mesh.vert
vec4 pointAt(sampler2D points, ivec2 px);
bool isValid(vec4 p);
vec3 normalAt(sampler2D points, ivec2 px);

uniform sampler2D coordinates;

out vec3 targetPoint;  // the point in the target camera frame (x right, y down, z forward)
out float vertexValid; // 1 for a measured point; very negative for a hole, so that any fragment
                       // of a triangle touching a hole interpolates below 0.5
out float sobel;       // Sobel magnitude of the distance around the vertex
out vec3 normal;       // vertex normal in the target camera frame

void main()
{
	ivec2 px = ivec2(gl_Vertex.xy);
	vec4 p = pointAt(coordinates, px);
	vertexValid = isValid(p) ? 1.0 : -10000.0;

	vec4 eye = gl_ModelViewMatrix * vec4(p.xyz, 1.0);
	targetPoint = eye.xyz * vec3(1.0, -1.0, -1.0);
	normal = mat3(gl_ModelViewMatrix) * normalAt(coordinates, px) * vec3(1.0, -1.0, -1.0);

	// Sobel of the distance; holes count as the centre value
	float k[9];
	for (int j = 0; j < 3; j++)
		for (int i = 0; i < 3; i++)
		{
			vec4 q = pointAt(coordinates, px + ivec2(i - 1, j - 1));
			k[j * 3 + i] = isValid(q) ? q.w : p.w;
		}
	float gx = (k[2] + 2.0 * k[5] + k[8]) - (k[0] + 2.0 * k[3] + k[6]);
	float gy = (k[6] + 2.0 * k[7] + k[8]) - (k[0] + 2.0 * k[1] + k[2]);
	sobel = length(vec2(gx, gy));

	gl_Position = gl_ProjectionMatrix * eye;
}
