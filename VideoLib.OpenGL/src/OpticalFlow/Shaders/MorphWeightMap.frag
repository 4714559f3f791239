#version 130
// As Morph3.frag, with the barycentric weights per pixel from weightMap.rgb.

uniform sampler2D source0;
uniform sampler2D source1;
uniform sampler2D source2;
uniform sampler2D opticalflow0;
uniform sampler2D opticalflow1;
uniform sampler2D opticalflow2;
uniform sampler2D weightMap;
uniform vec2 dxy;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec3 w = texture2D(weightMap, st).rgb;
	w /= max(w.x + w.y + w.z, 1e-6);
	vec2 f01 = texture2D(opticalflow0, st).xy;
	vec2 f02 = texture2D(opticalflow1, st).xy;
	vec2 p = w.y * f01 + w.z * f02;
	vec4 c0 = texture2D(source0, st - p * abs(dxy));
	vec4 c1 = texture2D(source1, st - (p - f01) * abs(dxy));
	vec4 c2 = texture2D(source2, st - (p - f02) * abs(dxy));
	gl_FragColor = w.x * c0 + w.y * c1 + w.z * c2;
}
