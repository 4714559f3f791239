#version 150 compatibility
// A soft line along the stroke's local x.
in vec2 strokeCoord;
in vec4 strokeColour;

void main()
{
	float mask = (1.0 - smoothstep(0.6, 1.0, abs(strokeCoord.x))) * (1.0 - smoothstep(0.1, 0.3, abs(strokeCoord.y)));
	gl_FragColor = vec4(strokeColour.rgb, strokeColour.a * mask);
}
