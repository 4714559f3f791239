#version 150 compatibility
// Expands each sprite into a quad of pointSize pixels, rotated along the stroke.
layout(points) in;
layout(triangle_strip, max_vertices = 4) out;

uniform float pointSize;

in vec2 vPosition[];
in vec4 vColour[];
in float vAngle[];

out vec2 strokeCoord;
out vec4 strokeColour;

void main()
{
	if (vColour[0].a <= 0.0) return;
	vec2 along = 0.5 * pointSize * vec2(cos(vAngle[0]), sin(vAngle[0]));
	vec2 across = vec2(-along.y, along.x);
	for (int i = 0; i < 4; i++) {
		vec2 s = vec2(i % 2 == 0 ? -1.0 : 1.0, i < 2 ? -1.0 : 1.0);
		strokeCoord = s;
		strokeColour = vColour[0];
		gl_Position = gl_ModelViewProjectionMatrix * vec4(vPosition[0] + s.x * along + s.y * across, 0.0, 1.0);
		EmitVertex();
	}
	EndPrimitive();
}
