#version 150 compatibility
// Joint bilateral fill-in of one level. Measured points (rawpoints valid, w > 0) are kept. A hole
// takes the weighted average of the valid points around it, weighted by distance in the image
// (spatialSigma, pixels) and by colour similarity in the guide image (rangeSigma); without
// recomputePoints, a point already filled at a coarser level is kept instead. No valid neighbour
// leaves the hole at 0. Debug views: threshMap (white = valid), debug (red = measured, green =
// filled), overlayColour (mixes in the guide image), overlayWeights (adds the weights of the
// neighbours of weightPoint, times weightScale, to red).
uniform sampler2D colour;
uniform sampler2D points;
uniform sampler2D rawpoints;
uniform float spatialSigma;
uniform float rangeSigma;
uniform bool recomputePoints;
uniform bool onOff;
uniform bool debug;
uniform bool overlayColour;
uniform bool overlayWeights;
uniform float weightScale;
uniform vec2 weightPoint;
uniform bool threshMap;

float weight(ivec2 d, vec3 dc)
{
	return exp(-float(d.x * d.x + d.y * d.y) / (2.0 * spatialSigma * spatialSigma)
		- dot(dc, dc) / (2.0 * rangeSigma * rangeSigma));
}

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(points, 0);
	vec4 raw = texelFetch(rawpoints, px, 0);
	vec4 result = texelFetch(points, px, 0);
	vec3 c = texelFetch(colour, px, 0).rgb;
	int radius = int(ceil(2.0 * spatialSigma));

	if (onOff && raw.w <= 0.0 && (recomputePoints || result.w <= 0.0))
	{
		vec4 sum = vec4(0.0);
		float weights = 0.0;
		for (int dy = -radius; dy <= radius; dy++)
			for (int dx = -radius; dx <= radius; dx++)
			{
				ivec2 q = px + ivec2(dx, dy);
				if (any(lessThan(q, ivec2(0))) || any(greaterThanEqual(q, size)))
					continue;
				vec4 s = texelFetch(points, q, 0);
				if (s.w <= 0.0)
					continue;
				float w = weight(ivec2(dx, dy), texelFetch(colour, q, 0).rgb - c);
				sum += w * s;
				weights += w;
			}
		result = weights > 0.0 ? sum / weights : vec4(0.0);
	}

	gl_FragColor = result;
	if (threshMap)
		gl_FragColor = vec4(vec3(result.w > 0.0 ? 1.0 : 0.0), 1.0);
	if (debug)
		gl_FragColor = vec4(raw.w > 0.0 ? 1.0 : 0.0, result.w > 0.0 ? 1.0 : 0.0, 0.0, 1.0);
	if (overlayColour)
		gl_FragColor.rgb = mix(gl_FragColor.rgb, c, 0.5);
	if (overlayWeights)
	{
		ivec2 d = px - ivec2(weightPoint);
		if (all(lessThanEqual(abs(d), ivec2(radius))))
			gl_FragColor.r += weightScale * weight(d, c - texelFetch(colour, ivec2(weightPoint), 0).rgb);
	}
}
