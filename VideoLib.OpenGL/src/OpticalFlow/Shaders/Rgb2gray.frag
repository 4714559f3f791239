#version 130
// Packs the grey values of up to three images into one texture: R = tex0, G = tex1, B = tex2.

uniform sampler2D tex0;
uniform sampler2D tex1;
uniform sampler2D tex2;
uniform int numInputs;

vec4 sampleClamped(sampler2D tex, vec2 st);
float rgb2gray(vec3 rgb);

void main()
{
	vec2 st = gl_TexCoord[0].st;
	float g0 = rgb2gray(sampleClamped(tex0, st).rgb);
	float g1 = numInputs > 1 ? rgb2gray(sampleClamped(tex1, st).rgb) : 0.0;
	float g2 = numInputs > 2 ? rgb2gray(sampleClamped(tex2, st).rgb) : 0.0;
	gl_FragColor = vec4(g0, g1, g2, 1.0);
}
