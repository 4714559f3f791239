#version 150 compatibility
// Tone renderer: normals from the points texture, Phong terms, then the output ToneOutput selects.
uniform sampler2D depth;	// points (xyz metres, w distance, 0 = hole)
uniform sampler2D colour;
uniform vec3 lightDirection;
uniform bool isPosition;
uniform float ambient;
uniform float diffuse;
uniform float specular;
uniform float shininess;
uniform vec4 toonStep;		// toon = x + y * smoothstep(z, w, phong)
uniform int toneOutput;

vec4 pointAt(sampler2D pts, ivec2 px);
bool isValid(vec4 p);
vec3 normalAt(sampler2D pts, ivec2 px);
vec3 lightVector(vec3 light, bool isPosition, vec3 p);
float diffuseTerm(vec3 n, vec3 l);
float specularTerm(vec3 n, vec3 l, vec3 p, float shininess);

float hash(vec2 v)
{
	return fract(sin(dot(v, vec2(12.9898, 78.233))) * 43758.5453);
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	ivec2 px = ivec2(st * vec2(textureSize(depth, 0)));
	vec4 p = pointAt(depth, px);
	vec3 video = texture(colour, st).rgb;
	bool ok = isValid(p);
	vec3 n = ok ? normalAt(depth, px) : vec3(0.0, 0.0, -1.0);
	vec3 pos = ok ? p.xyz : vec3(0.0, 0.0, 1.0);
	vec3 v = normalize(-pos);
	vec3 l = lightVector(lightDirection, isPosition, pos);
	// Holes get a neutral tone: fully lit, no highlight.
	float d = ok ? ambient + diffuse * diffuseTerm(n, l) : 1.0;
	float s = ok ? specular * specularTerm(n, l, pos, shininess) : 0.0;
	float toon = toonStep.x + toonStep.y * smoothstep(toonStep.z, toonStep.w, d + s);

	vec4 result;
	if (toneOutput == 0)		// Mixed: diffuse, specular and toon tones for the ridge detector
		result = vec4(d, s, toon, 1.0);
	else if (toneOutput == 1)	// Diffuse
		result = vec4(vec3(d), 1.0);
	else if (toneOutput == 2)	// Specular
		result = vec4(vec3(s), 1.0);
	else if (toneOutput == 3)	// Toon
		result = vec4(vec3(toon), 1.0);
	else if (toneOutput == 4)	// Normals
		result = vec4(n * 0.5 + 0.5, 1.0);
	else if (toneOutput == 5)	// VisibleNormals: in view axes (y up, z towards the viewer), those facing the camera
		result = vec4((n * vec3(1.0, -1.0, -1.0) * 0.5 + 0.5) * step(0.0, dot(n, v)), 1.0);
	else if (toneOutput == 6)	// Alignment
		result = vec4(vec3(max(dot(n, v), 0.0)), 1.0);
	else if (toneOutput == 7)	// HalfColour: toon in colour with white specular
		result = vec4(video * toon + vec3(s), 1.0);
	else if (toneOutput == 8) {	// ToonRelighting: a field of random virtual point lights
		float sum = 0.0;
		for (int i = 0; i < 4; i++) {
			vec3 light = vec3(hash(vec2(i, 1.0)) - 0.5, hash(vec2(i, 2.0)) - 0.5, -hash(vec2(i, 3.0)));
			sum += diffuseTerm(n, lightVector(light, true, pos));
		}
		result = vec4(video * (toonStep.x + toonStep.y * smoothstep(toonStep.z, toonStep.w, ambient + diffuse * sum / 4.0)), 1.0);
	}
	else if (toneOutput == 9)	// Video
		result = vec4(video, 1.0);
	else if (toneOutput == 10)	// Depth
		result = vec4(vec3(p.z), 1.0);
	else if (toneOutput == 11)	// Pointcloud
		result = p;
	else if (toneOutput == 12)	// Distance: squared distance
		result = vec4(vec3(dot(p.xyz, p.xyz)), 1.0);
	else				// ColorTone: the video lit by the diffuse tone
		result = vec4(video * d, 1.0);
	gl_FragColor = result;
}
