#version 150 compatibility
// One pass of a separable Gaussian that also transposes: out(u, v) sums in(v + k, u), so two
// passes give the 2-D blur. Holes (0) are left out.
uniform sampler2D inputTex;
uniform float sigma;

void main()
{
	ivec2 f = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(inputTex, 0);
	int r = int(ceil(2.5 * sigma));
	vec4 sum = vec4(0.0);
	float wsum = 0.0;
	for (int k = -r; k <= r; k++) {
		vec4 c = texelFetch(inputTex, clamp(ivec2(f.y + k, f.x), ivec2(0), size - 1), 0);
		float w = any(notEqual(c, vec4(0.0))) ? exp(-float(k * k) / (2.0 * sigma * sigma)) : 0.0;
		sum += w * c;
		wsum += w;
	}
	gl_FragColor = wsum > 0.0 ? sum / wsum : vec4(0.0);
}
