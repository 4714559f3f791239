#version 150 compatibility
// 1-D Gaussian blur along x.
uniform sampler2D src;
uniform float sigma;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(src, 0);
	int r = int(ceil(2.5 * sigma));
	vec4 sum = vec4(0.0);
	float wsum = 0.0;
	for (int k = -r; k <= r; k++) {
		float w = exp(-float(k * k) / (2.0 * sigma * sigma));
		sum += w * texelFetch(src, clamp(px + ivec2(k, 0), ivec2(0), size - 1), 0);
		wsum += w;
	}
	gl_FragColor = sum / wsum;
}
