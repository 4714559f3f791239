#version 150 compatibility
// Soft luminance quantisation; the sharpness follows the local gradient of L.
uniform sampler2D src;
uniform int q;
uniform float lambdaDelta;
uniform float omegaDelta;
uniform float lambdaPhi;
uniform float omegaPhi;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(src, 0) - 1;
	vec4 lab = texelFetch(src, px, 0);
	float gx = texelFetch(src, clamp(px + ivec2(1, 0), ivec2(0), size), 0).x - texelFetch(src, clamp(px - ivec2(1, 0), ivec2(0), size), 0).x;
	float gy = texelFetch(src, clamp(px + ivec2(0, 1), ivec2(0), size), 0).x - texelFetch(src, clamp(px - ivec2(0, 1), ivec2(0), size), 0).x;
	float g = clamp(0.5 * length(vec2(gx, gy)), lambdaDelta, omegaDelta);
	float phi = lambdaPhi + (omegaPhi - lambdaPhi) * (g - lambdaDelta) / max(omegaDelta - lambdaDelta, 1e-6);
	float dq = 100.0 / float(q);
	float nearest = dq * floor(lab.x / dq + 0.5);
	gl_FragColor = vec4(nearest + 0.5 * dq * tanh(phi * (lab.x - nearest)), lab.yz, 1.0);
}
