#version 130
// In-between view of three images at barycentric weights, from the flows 0->1 and 0->2 (1->2 is not needed):
// the point seen at x0 in view 0 appears at x0 + w1 f01 + w2 f02. The flows count y along t (see ScaleToResult.frag);
// dxy carries the solver's negative y step.

uniform sampler2D source0;
uniform sampler2D source1;
uniform sampler2D source2;
uniform sampler2D opticalflow0;
uniform sampler2D opticalflow1;
uniform sampler2D opticalflow2;
uniform vec3 weights;
uniform vec2 dxy;

vec4 morph3(vec2 st, vec3 w)
{
	vec2 f01 = texture2D(opticalflow0, st).xy;
	vec2 f02 = texture2D(opticalflow1, st).xy;
	vec2 p = w.y * f01 + w.z * f02;
	vec4 c0 = texture2D(source0, st - p * abs(dxy));
	vec4 c1 = texture2D(source1, st - (p - f01) * abs(dxy));
	vec4 c2 = texture2D(source2, st - (p - f02) * abs(dxy));
	return w.x * c0 + w.y * c1 + w.z * c2;
}

void main()
{
	gl_FragColor = morph3(gl_TexCoord[0].st, weights);
}
