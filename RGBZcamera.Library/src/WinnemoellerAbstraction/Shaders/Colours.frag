#version 150 compatibility
// Colour conversions between sRGB and CIE Lab (D65 white); functions only, linked with
// RGB2Lab.frag and Lab2RGB.frag. L is in [0,100], a and b roughly in [-128,127].

const vec3 white = vec3(0.95047, 1.0, 1.08883);

vec3 srgbToLinear(vec3 c)
{
	return mix(c / 12.92, pow((c + 0.055) / 1.055, vec3(2.4)), step(0.04045, c));
}

vec3 linearToSrgb(vec3 c)
{
	return mix(c * 12.92, 1.055 * pow(c, vec3(1.0 / 2.4)) - 0.055, step(0.0031308, c));
}

vec3 rgb2xyz(vec3 c)
{
	return mat3(0.4124, 0.2126, 0.0193, 0.3576, 0.7152, 0.1192, 0.1805, 0.0722, 0.9505) * srgbToLinear(c);
}

vec3 xyz2rgb(vec3 c)
{
	return linearToSrgb(max(mat3(3.2406, -0.9689, 0.0557, -1.5372, 1.8758, -0.2040, -0.4986, 0.0415, 1.0570) * c, 0.0));
}

vec3 xyz2lab(vec3 c)
{
	vec3 t = c / white;
	vec3 f = mix(t / (3.0 * 0.0428061) + 4.0 / 29.0, pow(t, vec3(1.0 / 3.0)), step(0.008856, t));
	return vec3(116.0 * f.y - 16.0, 500.0 * (f.x - f.y), 200.0 * (f.y - f.z));
}

vec3 lab2xyz(vec3 lab)
{
	float fy = (lab.x + 16.0) / 116.0;
	vec3 f = vec3(fy + lab.y / 500.0, fy, fy - lab.z / 200.0);
	return white * mix(3.0 * 0.0428061 * (f - 4.0 / 29.0), f * f * f, step(6.0 / 29.0, f));
}

vec3 rgb2lab(vec3 c)
{
	return xyz2lab(rgb2xyz(c));
}

vec3 lab2rgb(vec3 lab)
{
	return clamp(xyz2rgb(lab2xyz(lab)), 0.0, 1.0);
}

// Scales the chroma of a Lab colour.
vec3 saturateLab(vec3 lab, float saturation)
{
	return vec3(lab.x, lab.yz * saturation);
}
