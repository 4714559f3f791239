#version 150 compatibility
// Abstracted lines: ridges and valleys of the blurred tone images become lines over the toon-blended video.
uniform sampler2D inputTex;	// blurred Mixed tone: r diffuse, g specular, b toon
uniform sampler2D video;
uniform float lineWidth;
uniform int steps;
uniform float beta;
uniform float valleysLower, valleysUpper, valleysAlpha;
uniform float ridgesDLower, ridgesDUpper, ridgesDAlpha;
uniform float ridgesSLower, ridgesSUpper, ridgesSAlpha;
uniform int blendMode;		// 0 Additive, 1 Multicative
uniform float blendFactor;	// 0 video, 1 toon
uniform float saturation;

float tone(vec2 px, int ch)
{
	return texture(inputTex, px / vec2(textureSize(inputTex, 0)))[ch];
}

// Opacity of a line at the pixel: walks towards the nearest extremum of the tone (a valley when
// sgn is 1, a ridge when -1) across the principal direction, and draws when it lies within half
// the line width. The curvature is the second difference over half the line width.
float line(int ch, float sgn, float lower, float upper, float alpha)
{
	float h = max(lineWidth * 0.5, 1.0);
	vec2 start = gl_FragCoord.xy;
	vec2 pos = start;
	vec2 e = vec2(1.0, 0.0);
	float d2 = 0.0, x0 = 0.0;
	for (int i = 0; i <= steps; i++) {
		// Hessian of the tone, one pixel apart
		float c = tone(pos, ch);
		float hxx = tone(pos + vec2(1, 0), ch) + tone(pos - vec2(1, 0), ch) - 2.0 * c;
		float hyy = tone(pos + vec2(0, 1), ch) + tone(pos - vec2(0, 1), ch) - 2.0 * c;
		float hxy = 0.25 * (tone(pos + vec2(1, 1), ch) + tone(pos - vec2(1, 1), ch) - tone(pos + vec2(1, -1), ch) - tone(pos + vec2(-1, 1), ch));
		// eigenvector of the eigenvalue that is largest in sgn's direction
		float m = 0.5 * (hxx + hyy), r = sqrt(0.25 * (hxx - hyy) * (hxx - hyy) + hxy * hxy);
		float lambda = m + sgn * r;
		vec2 v = abs(hxy) > 1e-12 ? vec2(lambda - hyy, hxy) : (abs(hxx - lambda) < abs(hyy - lambda) ? vec2(1, 0) : vec2(0, 1));
		e = normalize(v);
		float tp = tone(pos + h * e, ch), tm = tone(pos - h * e, ch);
		d2 = tp + tm - 2.0 * c;
		if (sgn * d2 <= 0.0) return 0.0;
		x0 = clamp(-0.5 * (tp - tm) / d2, -1.0, 1.0);
		if (i < steps) pos += beta * x0 * h * e;
	}
	float dist = length(pos + x0 * h * e - start);
	if (dist > h) return 0.0;
	return smoothstep(lower, upper, abs(d2)) * alpha;
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec3 colour = texture(video, st).rgb;
	colour = mix(vec3(dot(colour, vec3(0.299, 0.587, 0.114))), colour, saturation);
	float toon = texture(inputTex, st).b;
	vec3 base = blendMode == 0 ? mix(colour, vec3(toon), blendFactor) : mix(colour, colour * toon, blendFactor);

	base = mix(base, vec3(0.0), line(0, 1.0, valleysLower, valleysUpper, valleysAlpha));
	base = mix(base, vec3(1.0), line(0, -1.0, ridgesDLower, ridgesDUpper, ridgesDAlpha));
	base = mix(base, vec3(1.0), line(1, -1.0, ridgesSLower, ridgesSUpper, ridgesSAlpha));
	gl_FragColor = vec4(clamp(base, 0.0, 1.0), 1.0);
}
