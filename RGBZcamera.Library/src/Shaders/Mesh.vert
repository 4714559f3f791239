#version 150 compatibility
// Shared mesh functions, no main(). Linked as a vertex shader by ReprojectionNode, StereoWarper and
// HatchingFilter, and as a fragment shader by ToneRendererNode, BackgroundSubtraction and
// XToonShader, so it uses nothing that only one stage has. Callers declare the prototypes they use.
//
// A points texture holds per pixel the 3-D point in metres in the camera frame (x right, y down,
// z forward) in xyz and its distance in w; 0 marks a missing sample. Each program names its
// points sampler differently, so the sampler is passed in.

// The point at pixel px, clamped to the texture.
vec4 pointAt(sampler2D points, ivec2 px)
{
	return texelFetch(points, clamp(px, ivec2(0), textureSize(points, 0) - 1), 0);
}

// The point at normalised texture coordinates st (nearest pixel).
vec4 pointAtCoord(sampler2D points, vec2 st)
{
	return pointAt(points, ivec2(floor(st * vec2(textureSize(points, 0)))));
}

bool isValid(vec4 p)
{
	return p.z > 0.0;
}

// Surface normal at px from the neighbouring points: central differences, one-sided next to a
// hole, turned towards the camera. Zero where no neighbours are valid.
vec3 normalAt(sampler2D points, ivec2 px)
{
	vec4 c = pointAt(points, px);
	vec4 l = pointAt(points, px - ivec2(1, 0)), r = pointAt(points, px + ivec2(1, 0));
	vec4 u = pointAt(points, px - ivec2(0, 1)), d = pointAt(points, px + ivec2(0, 1));
	if (!isValid(c))
		return vec3(0.0);
	vec3 dx = (isValid(r) ? r.xyz : c.xyz) - (isValid(l) ? l.xyz : c.xyz);
	vec3 dy = (isValid(d) ? d.xyz : c.xyz) - (isValid(u) ? u.xyz : c.xyz);
	vec3 n = cross(dx, dy);
	if (dot(n, n) == 0.0)
		return vec3(0.0);
	n = normalize(n);
	return dot(n, -c.xyz) < 0.0 ? -n : n;
}

// Unit vector from the surface point p towards the light (a direction, or a position).
vec3 lightVector(vec3 light, bool isPosition, vec3 p)
{
	return normalize(isPosition ? light - p : light);
}

// Phong diffuse term N.L.
float diffuseTerm(vec3 n, vec3 l)
{
	return max(dot(n, l), 0.0);
}

// Phong specular term (R.V)^shininess, the viewer sitting at the origin.
float specularTerm(vec3 n, vec3 l, vec3 p, float shininess)
{
	if (dot(n, l) <= 0.0)
		return 0.0;
	return pow(max(dot(reflect(-l, n), normalize(-p)), 0.0), shininess);
}

// Foreground test against the background plane (a,b,c,d): a*x+b*y+c*z+d > threshold.
bool isForeground(vec4 plane, float threshold, vec3 p)
{
	return dot(plane, vec4(p, 1.0)) > threshold;
}
