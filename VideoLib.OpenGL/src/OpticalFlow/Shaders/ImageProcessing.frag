#version 130
// Functions shared by the image processing shaders of the optical flow (linked as a second fragment object, no main).
// Textures are sampled only inside their texel centres: the flow textures use GL_CLAMP, whose border would creep in.

vec4 sampleClamped(sampler2D tex, vec2 st)
{
	vec2 halfTexel = 0.5 / vec2(textureSize(tex, 0));
	return texture2D(tex, clamp(st, halfTexel, 1.0 - halfTexel));
}

// 5-tap 1-D convolution along dxy, centred on st.
vec4 convolve1D5(sampler2D tex, vec2 st, vec2 dxy, float mask[5])
{
	vec4 sum = vec4(0.0);
	for (int i = 0; i < 5; i++)
		sum += mask[i] * sampleClamped(tex, st + float(i - 2) * dxy);
	return sum;
}

// Luminance of an RGB colour in [0, 255].
float rgb2gray(vec3 rgb)
{
	return 255.0 * dot(rgb, vec3(0.299, 0.587, 0.114));
}
