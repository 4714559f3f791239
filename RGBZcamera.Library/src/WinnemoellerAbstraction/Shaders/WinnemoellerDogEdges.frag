#version 150 compatibility
// Difference-of-Gaussians edges on L: 1 where there is no edge, darker towards edges.
uniform sampler2D srcCentre;
uniform sampler2D srcSurround;
uniform float tau;
uniform float phiE;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	float d = texture(srcCentre, st).x - tau * texture(srcSurround, st).x;
	float e = d > 0.0 ? 1.0 : 1.0 + tanh(phiE * d);
	gl_FragColor = vec4(e, e, e, 1.0);
}
