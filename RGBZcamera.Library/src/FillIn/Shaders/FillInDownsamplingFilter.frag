#version 150 compatibility
// Sparse downsampling: out(i,j) = in(i*factor+sampleOffset, j*factor+sampleOffset), no averaging.
// Where that sample is a hole (all 0), any valid sample of the factor x factor block is taken.
uniform sampler2D inputTex;
uniform int factor;
uniform int sampleOffset;

void main()
{
	ivec2 size = textureSize(inputTex, 0);
	ivec2 base = ivec2(gl_FragCoord.xy) * factor + sampleOffset;
	vec4 s = texelFetch(inputTex, min(base, size - 1), 0);
	for (int j = 0; j < factor && s == vec4(0.0); j++)
		for (int i = 0; i < factor && s == vec4(0.0); i++)
			s = texelFetch(inputTex, min(base + ivec2(i, j), size - 1), 0);
	gl_FragColor = s;
}
