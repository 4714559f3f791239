#version 150 compatibility
// Flow-compensated running average: mix(previous(p - flow(p)), current(p), weight), the flow in
// pixels from the previous to the current frame. On the first frame weight is 1.
uniform sampler2D current;
uniform sampler2D previous;
uniform sampler2D flow;
uniform float weight;

void main()
{
	vec2 size = vec2(textureSize(current, 0));
	vec2 st = gl_FragCoord.xy / size;
	vec2 f = texture(flow, st).xy;
	gl_FragColor = mix(texture(previous, (gl_FragCoord.xy - f) / size), texture(current, st), weight);
}
