#version 150 compatibility
// Sparse upsampling: keeps the high-resolution points where they are valid (w > 0) and takes the
// nearest low-resolution (filled) point elsewhere.
uniform sampler2D lores;
uniform sampler2D hires;
uniform int factor;
uniform int sampleOffset;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	vec4 h = texelFetch(hires, px, 0);
	if (h.w > 0.0)
	{
		gl_FragColor = h;
		return;
	}
	ivec2 lo = clamp((px - sampleOffset) / factor, ivec2(0), textureSize(lores, 0) - 1);
	gl_FragColor = texelFetch(lores, lo, 0);
}
