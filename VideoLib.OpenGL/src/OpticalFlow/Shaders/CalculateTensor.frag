#version 130
// Motion tensors of the data term, linearised at the current flow w = (u, v) (pixels of this level):
// brightness constancy J0 = (Ix, Iy, Iz)(Ix, Iy, Iz)^T and gradient constancy
// J1 = (Ixx, Ixy, Ixz)(Ixx, Ixy, Ixz)^T + (Ixy, Iyy, Iyz)(Ixy, Iyy, Iyz)^T,
// where the second image (G channel) and its derivatives are read at x + w and the first (R channel) at x.
// Layout (divided by TENSOR_SCALE to stay inside half float range), read back by JacobiAndUpdateUV.frag:
//   [0] = (J0_11, J0_12, J0_22, 0)   [1] = (J0_13, J0_23, J0_33, 0)
//   [2] = (J1_11, J1_12, J1_22, 0)   [3] = (J1_13, J1_23, J1_33, 0)

uniform sampler2D texSource;
uniform sampler2D texDX;
uniform sampler2D texDY;
uniform sampler2D texDXX;
uniform sampler2D texDXY;
uniform sampler2D texDYY;
uniform sampler2D texUVField;
uniform vec2 dxy;

const float TENSOR_SCALE = 256.0;

vec4 sampleClamped(sampler2D tex, vec2 st)
{
	vec2 halfTexel = 0.5 / vec2(textureSize(tex, 0));
	return texture2D(tex, clamp(st, halfTexel, 1.0 - halfTexel));
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec2 stw = st + sampleClamped(texUVField, st).xy * dxy;

	float i0 = sampleClamped(texSource, st).r;
	float i1 = sampleClamped(texSource, stw).g;
	vec2 dx = vec2(sampleClamped(texDX, st).r, sampleClamped(texDX, stw).g);
	vec2 dy = vec2(sampleClamped(texDY, st).r, sampleClamped(texDY, stw).g);
	vec2 dxx = vec2(sampleClamped(texDXX, st).r, sampleClamped(texDXX, stw).g);
	vec2 dxy2 = vec2(sampleClamped(texDXY, st).r, sampleClamped(texDXY, stw).g);
	vec2 dyy = vec2(sampleClamped(texDYY, st).r, sampleClamped(texDYY, stw).g);

	// brightness constancy
	vec3 b = vec3(0.5 * (dx.x + dx.y), 0.5 * (dy.x + dy.y), i1 - i0);
	// gradient constancy, one row per component of the gradient
	vec3 gx = vec3(0.5 * (dxx.x + dxx.y), 0.5 * (dxy2.x + dxy2.y), dx.y - dx.x);
	vec3 gy = vec3(0.5 * (dxy2.x + dxy2.y), 0.5 * (dyy.x + dyy.y), dy.y - dy.x);

	// no data where the flow leads out of the image: the smoothness term fills in
	float inside = any(lessThan(stw, vec2(0.0))) || any(greaterThan(stw, vec2(1.0))) ? 0.0 : 1.0;
	b *= inside; gx *= inside; gy *= inside;

	gl_FragData[0] = vec4(b.x * b.x, b.x * b.y, b.y * b.y, 0.0) / TENSOR_SCALE;
	gl_FragData[1] = vec4(b.x * b.z, b.y * b.z, b.z * b.z, 0.0) / TENSOR_SCALE;
	gl_FragData[2] = vec4(gx.x * gx.x + gy.x * gy.x, gx.x * gx.y + gy.x * gy.y, gx.y * gx.y + gy.y * gy.y, 0.0) / TENSOR_SCALE;
	gl_FragData[3] = vec4(gx.x * gx.z + gy.x * gy.z, gx.y * gx.z + gy.y * gy.z, gx.z * gx.z + gy.z * gy.z, 0.0) / TENSOR_SCALE;
}
