#version 150 compatibility
// Writes the warped point (target 0) and its colour (target 1). Triangles stretched across a depth
// jump (disocclusions) take the colour of the farther, background side, shift pixels beyond it.
uniform sampler2D coordinates;
uniform sampler2D video;
uniform float shift;

in vec3 vPoint;
in vec2 vTexel;
in float vValid;


void main()
{
	if (vValid < 0.999) discard;
	vec2 t = vTexel;
	if (fwidth(vPoint.z) > 0.02 * vPoint.z) {
		// the source texels around this spot: the nearest and the farthest one
		vec2 scale = vec2(textureSize(coordinates, 0)) / vec2(textureSize(video, 0));
		ivec2 a = ivec2(floor(t * scale - 0.5));
		ivec2 nearPx = a, farPx = a;
		float nearZ = 1e30, farZ = 0.0;
		for (int i = 0; i < 4; i++) {
			ivec2 q = a + ivec2(i % 2, i / 2);
			vec4 p = texelFetch(coordinates, clamp(q, ivec2(0), textureSize(coordinates, 0) - 1), 0);
			if (p.z <= 0.0) continue;	// hole
			if (p.z < nearZ) { nearZ = p.z; nearPx = q; }
			if (p.z > farZ) { farZ = p.z; farPx = q; }
		}
		vec2 dir = farPx == nearPx ? vec2(0.0) : normalize(vec2(farPx - nearPx));
		t = (vec2(farPx) + 0.5 + dir * shift) / scale;
	}
	gl_FragData[0] = vec4(vPoint, length(vPoint));
	gl_FragData[1] = vec4(texture(video, t / vec2(textureSize(video, 0))).rgb, 1.0);
}
