#version 150 compatibility
// Edge-preserving smoothing of the points: range weight on depth, holes (0) left out.
uniform sampler2D inputTex;
uniform float spatialSigma;
uniform float rangeSigma;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(inputTex, 0);
	vec4 centre = texelFetch(inputTex, px, 0);
	if (centre.z <= 0.0) { gl_FragColor = centre; return; }
	int r = int(ceil(2.0 * spatialSigma));
	vec4 sum = vec4(0.0);
	float wsum = 0.0;
	for (int y = -r; y <= r; y++)
		for (int x = -r; x <= r; x++) {
			vec4 p = texelFetch(inputTex, clamp(px + ivec2(x, y), ivec2(0), size - 1), 0);
			float dz = p.z - centre.z;
			float w = p.z > 0.0 ? exp(-float(x * x + y * y) / (2.0 * spatialSigma * spatialSigma) - dz * dz / (2.0 * rangeSigma * rangeSigma)) : 0.0;
			sum += w * p;
			wsum += w;
		}
	gl_FragColor = sum / wsum;
}
