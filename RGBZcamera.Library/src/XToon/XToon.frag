#version 150 compatibility
// X-Toon: the tone map is looked up at (tone, detail); the tone is the diffuse term, the detail
// comes from the attribute map.
uniform sampler2D points;
uniform sampler2D toonTexture;
uniform int attributeMap;	// 0 None, 1 DepthBased, 2 Highlights, 3-5 debug views, 6 ColorIntensity
uniform vec2 depthRange;
uniform vec3 lightDirection;
uniform bool isPosition;
uniform float diffuse;
uniform float specular;
uniform float shininess;
uniform bool silhouetteSmoothing;

vec4 pointAt(sampler2D points, ivec2 px);
bool isValid(vec4 p);
vec3 normalAt(sampler2D points, ivec2 px);
vec3 lightVector(vec3 light, bool isPosition, vec3 p);
float diffuseTerm(vec3 n, vec3 l);
float specularTerm(vec3 n, vec3 l, vec3 p, float shininess);

void main()
{
	ivec2 px = ivec2(gl_TexCoord[0].st * vec2(textureSize(points, 0)));
	vec4 p = pointAt(points, px);
	if (!isValid(p)) {
		gl_FragColor = vec4(1.0);
		return;
	}
	vec3 n = normalAt(points, px);
	if (silhouetteSmoothing) {
		// average the normals of the valid neighbours, which rounds off silhouettes
		vec3 sum = vec3(0.0);
		for (int y = -3; y <= 3; y++)
			for (int x = -3; x <= 3; x++)
				sum += normalAt(points, px + ivec2(x, y));
		n = dot(sum, sum) > 0.0 ? normalize(sum) : n;
	}
	vec3 l = lightVector(lightDirection, isPosition, p.xyz);
	float u = clamp(diffuse * diffuseTerm(n, l), 0.0, 1.0);
	float s = clamp(specular * specularTerm(n, l, p.xyz, shininess), 0.0, 1.0);
	float depth = clamp(1.0 - log(p.z / depthRange.x) / log(depthRange.y / depthRange.x), 0.0, 1.0);

	if (attributeMap == 3) { gl_FragColor = vec4(vec3(depth), 1.0); return; }
	if (attributeMap == 4) { gl_FragColor = vec4(vec3(u), 1.0); return; }
	if (attributeMap == 5) { gl_FragColor = vec4(vec3(s), 1.0); return; }
	float v = attributeMap == 1 ? depth : attributeMap == 2 ? s : attributeMap == 6 ? u : 0.0;
	gl_FragColor = vec4(texture(toonTexture, vec2(u, v)).rgb, 1.0);
}
