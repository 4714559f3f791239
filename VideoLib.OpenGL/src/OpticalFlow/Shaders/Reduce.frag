#version 130
// One axis of the pyramid REDUCE: binomial low-pass along dxy. The vertical pass is drawn at half size,
// which decimates the image.

uniform sampler2D source;
uniform vec2 dxy;

vec4 convolve1D5(sampler2D tex, vec2 st, vec2 dxy, float mask[5]);

void main()
{
	float binomial[5] = float[5](0.0625, 0.25, 0.375, 0.25, 0.0625);
	gl_FragColor = convolve1D5(source, gl_TexCoord[0].st, dxy, binomial);
}
