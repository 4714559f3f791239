#version 150 compatibility
// Fills holes (0) in a depth image with the median of the valid values in the 3x3 neighbourhood;
// valid pixels pass through. ("input" is a reserved GLSL word, hence inputTex.)
uniform sampler2D inputTex;

void main()
{
	ivec2 px = ivec2(gl_FragCoord.xy);
	ivec2 size = textureSize(inputTex, 0);
	vec4 centre = texelFetch(inputTex, px, 0);
	if (centre.r != 0.0)
	{
		gl_FragColor = centre;
		return;
	}

	float v[9];
	int n = 0;
	for (int dy = -1; dy <= 1; dy++)
		for (int dx = -1; dx <= 1; dx++)
		{
			float s = texelFetch(inputTex, clamp(px + ivec2(dx, dy), ivec2(0), size - 1), 0).r;
			if (s != 0.0)
				v[n++] = s;
		}
	if (n == 0)
	{
		gl_FragColor = centre;
		return;
	}

	// insertion sort of the valid values; take the middle one (a measured value, no blend)
	for (int i = 1; i < n; i++)
	{
		float x = v[i];
		int j = i - 1;
		while (j >= 0 && v[j] > x)
		{
			v[j + 1] = v[j];
			j--;
		}
		v[j + 1] = x;
	}
	gl_FragColor = vec4(vec3(v[n / 2]), 1.0);
}
