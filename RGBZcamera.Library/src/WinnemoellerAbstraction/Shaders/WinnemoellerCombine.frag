#version 150 compatibility
// Darkens the quantised Lab image by the edges.
uniform sampler2D srcSmooth;
uniform sampler2D srcEdges;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec4 lab = texture(srcSmooth, st);
	gl_FragColor = vec4(lab.x * texture(srcEdges, st).x, lab.yz, 1.0);
}
