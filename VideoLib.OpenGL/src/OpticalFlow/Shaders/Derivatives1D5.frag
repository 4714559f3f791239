#version 130
// First derivatives of all channels (R = first image, G = second image) with a 5-point mask.
// gl_FragData[0] = d/dx (along dxy), gl_FragData[1] = d/dy (along dyx), both per pixel.

uniform sampler2D source;
uniform vec2 dxy;
uniform vec2 dyx;
uniform float mask[5];

vec4 convolve1D5(sampler2D tex, vec2 st, vec2 dxy, float mask[5]);

void main()
{
	vec2 st = gl_TexCoord[0].st;
	gl_FragData[0] = convolve1D5(source, st, dxy, mask);
	gl_FragData[1] = convolve1D5(source, st, dyx, mask);
}
