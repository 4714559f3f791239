#version 130
// In-between frame of two images along the flow from source to target (source(x) = target(x + flow)).
// value = (m, m, 1 - m, 1 - m) with m = 1 - morph value: the source is read back along the part of the
// flow already travelled, the target forward along the rest, and both are blended. The flow counts y along t
// (see ScaleToResult.frag); dxy carries the solver's negative y step.

uniform sampler2D source;
uniform sampler2D target;
uniform sampler2D opticalflow;
uniform vec4 value;
uniform vec4 dxy;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec4 flow = texture2D(opticalflow, st);
	vec4 s = texture2D(source, st - value.zw * flow.xy * abs(dxy.xy));
	vec4 t = texture2D(target, st + value.xy * flow.xy * abs(dxy.zw));
	gl_FragColor = value.x * s + value.z * t;
}
