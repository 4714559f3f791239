#version 130
// Robust smoothness weight (diffusivity) Psi'(|grad(u + du)|^2 + |grad(v + dv)|^2) = 1 / sqrt(1 + s / EPS_S^2):
// one where the flow is smooth, smaller across motion boundaries. Written to all channels.

uniform sampler2D texUVField;
uniform sampler2D texDUVField;
uniform vec2 dxy;

const float EPS_S = 1.0;

vec4 sampleClamped(sampler2D tex, vec2 st)
{
	vec2 halfTexel = 0.5 / vec2(textureSize(tex, 0));
	return texture2D(tex, clamp(st, halfTexel, 1.0 - halfTexel));
}

vec2 flow(vec2 st)
{
	return sampleClamped(texUVField, st).xy + sampleClamped(texDUVField, st).xy;
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec2 fx = 0.5 * (flow(st + vec2(dxy.x, 0.0)) - flow(st - vec2(dxy.x, 0.0)));
	vec2 fy = 0.5 * (flow(st + vec2(0.0, dxy.y)) - flow(st - vec2(0.0, dxy.y)));
	float s = dot(fx, fx) + dot(fy, fy);
	gl_FragColor = vec4(1.0 / sqrt(1.0 + s / (EPS_S * EPS_S)));
}
