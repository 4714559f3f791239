#version 130
// In-between frame at value (0 = source, 1 = target) along the flow from source to target
// (source(x) = target(x + flow), flow in pixels, y along t, the rows of the image).

uniform sampler2D source;
uniform sampler2D target;
uniform sampler2D flow;
uniform float value;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec2 f = texture2D(flow, st).xy / vec2(textureSize(flow, 0));
	vec4 s = texture2D(source, st - value * f);
	vec4 t = texture2D(target, st + (1.0 - value) * f);
	gl_FragColor = mix(s, t, value);
}
