#version 130
// Separable 5-tap linear filter (the Gaussian pre-smoothing), one axis per pass: out = sum mask[i] * source(st + (i-2) dxy).

uniform sampler2D source;
uniform vec2 dxy;
uniform float mask[5];

vec4 convolve1D5(sampler2D tex, vec2 st, vec2 dxy, float mask[5]);

void main()
{
	gl_FragColor = convolve1D5(source, gl_TexCoord[0].st, dxy, mask);
}
