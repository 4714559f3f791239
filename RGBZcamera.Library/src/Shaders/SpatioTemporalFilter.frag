#version 150 compatibility
// Spatio-temporal filter of a points texture (xyz metres, w distance, 0 = hole).
// Spatial part: joint bilateral average of the valid current points around the pixel, weighted by
// image distance (spatialSigma, pixels), colour similarity in the current video (colourSigma) and
// distance similarity (distanceSigma, metres).
// Temporal part: the previous output at p - flow(p) (flow in pixels, from the previous to the
// current frame), weighted by falloffWeight * exp(-|flow|^2 / 2 flowSigma^2) and by how well the
// previous video there matches the current colour. Holes stay holes.
uniform sampler2D currentVideo;
uniform sampler2D previousVideo;
uniform sampler2D opticalFlow;
uniform sampler2D currentDistance;
uniform sampler2D previousDistance;
uniform float spatialSigma;
uniform float flowSigma;
uniform float colourSigma;
uniform float distanceSigma;
uniform float falloffWeight;

float gauss(float squared, float sigma)
{
	return exp(-squared / (2.0 * sigma * sigma));
}

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(currentDistance, 0);
	vec2 st = gl_FragCoord.xy / vec2(size);
	vec4 centre = texelFetch(currentDistance, px, 0);
	vec3 c = texture(currentVideo, st).rgb;
	if (centre.w <= 0.0)
	{
		gl_FragColor = vec4(0.0);
		return;
	}

	int radius = int(ceil(2.0 * spatialSigma));
	vec4 sum = vec4(0.0);
	float weights = 0.0;
	for (int dy = -radius; dy <= radius; dy++)
		for (int dx = -radius; dx <= radius; dx++)
		{
			ivec2 q = px + ivec2(dx, dy);
			if (any(lessThan(q, ivec2(0))) || any(greaterThanEqual(q, size)))
				continue;
			vec4 s = texelFetch(currentDistance, q, 0);
			if (s.w <= 0.0)
				continue;
			vec3 dc = texture(currentVideo, (vec2(q) + 0.5) / vec2(size)).rgb - c;
			float w = gauss(float(dx * dx + dy * dy), spatialSigma)
				* gauss(dot(dc, dc), colourSigma)
				* gauss((s.w - centre.w) * (s.w - centre.w), distanceSigma);
			sum += w * s;
			weights += w;
		}
	vec4 spatial = sum / weights;

	vec2 flow = texture(opticalFlow, st).xy;
	vec2 previousPos = gl_FragCoord.xy - flow;
	vec4 history = texelFetch(previousDistance, clamp(ivec2(floor(previousPos)), ivec2(0), size - 1), 0);
	vec3 dc = texture(previousVideo, previousPos / vec2(size)).rgb - c;
	float temporal = falloffWeight * gauss(dot(flow, flow), flowSigma) * gauss(dot(dc, dc), colourSigma);
	if (history.w <= 0.0)
		temporal = 0.0;

	gl_FragColor = mix(spatial, history, temporal);
}
