#version 130
// Carries the flow of a coarser level to the next finer one: bilinear upsampling, pixel units double.

uniform sampler2D texUVField;

void main()
{
	vec2 halfTexel = 0.5 / vec2(textureSize(texUVField, 0));
	gl_FragColor = 2.0 * texture2D(texUVField, clamp(gl_TexCoord[0].st, halfTexel, 1.0 - halfTexel));
}
