#version 130
// Second derivatives from the first ones: [0] = dxx, [1] = dxy (mean of both mixed derivatives), [2] = dyy.

uniform sampler2D sourcex;
uniform sampler2D sourcey;
uniform vec2 dxy;
uniform vec2 dyx;
uniform float mask[5];

vec4 convolve1D5(sampler2D tex, vec2 st, vec2 dxy, float mask[5]);

void main()
{
	vec2 st = gl_TexCoord[0].st;
	gl_FragData[0] = convolve1D5(sourcex, st, dxy, mask);
	gl_FragData[1] = 0.5 * (convolve1D5(sourcex, st, dyx, mask) + convolve1D5(sourcey, st, dxy, mask));
	gl_FragData[2] = convolve1D5(sourcey, st, dyx, mask);
}
