#version 150 compatibility
// 1-D bilateral filter along y in Lab: spatial sigma in pixels, range sigma in Lab units.
uniform sampler2D src;
uniform float sigmaD;
uniform float sigmaR;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(src, 0);
	vec4 centre = texelFetch(src, px, 0);
	int r = int(ceil(2.0 * sigmaD));
	vec4 sum = vec4(0.0);
	float wsum = 0.0;
	for (int k = -r; k <= r; k++) {
		vec4 c = texelFetch(src, clamp(px + ivec2(0, k), ivec2(0), size - 1), 0);
		vec3 d = c.rgb - centre.rgb;
		float w = exp(-float(k * k) / (2.0 * sigmaD * sigmaD) - dot(d, d) / (2.0 * sigmaR * sigmaR));
		sum += w * c;
		wsum += w;
	}
	gl_FragColor = sum / wsum;
}
