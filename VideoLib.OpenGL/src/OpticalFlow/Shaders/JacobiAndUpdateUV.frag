#version 130
// One Jacobi step for the flow increment dw = (du, dv) of the warping scheme, solved per pixel for both
// components together, followed by the update of the flow:
//   (Psi_D0' J0 + beta Psi_D1' J1)(dw, 1) - alpha div(Phi3 grad(w + dw)) = 0,
// with Psi' (s) = 1 / sqrt(1 + s / EPS_D^2) (robust data weights) and Phi3 the smoothness weight.
// Writes [0] = w + dw (the new flow; the tensor is linearised there next time) and [1] = 0 (the increment is used up).
// Tensor layout: see CalculateTensor.frag.

uniform sampler2D texTensor0;
uniform sampler2D texTensor1;
uniform sampler2D texTensor2;
uniform sampler2D texTensor3;
uniform sampler2D texUVField;
uniform sampler2D texDUVField;
uniform sampler2D texPhi3;
uniform vec2 dxy;
uniform vec2 alphav2;
uniform vec4 alphav4;
uniform vec4 betav4;

const float TENSOR_SCALE = 256.0;
const float EPS_D = 10.0;

vec4 sampleClamped(sampler2D tex, vec2 st)
{
	vec2 halfTexel = 0.5 / vec2(textureSize(tex, 0));
	return texture2D(tex, clamp(st, halfTexel, 1.0 - halfTexel));
}

// Robust weight of a data term with tensor (a11 a12 a22 / a13 a23 a33) at increment d.
float robustWeight(vec3 a, vec3 b, vec2 d)
{
	float s = a.x * d.x * d.x + 2.0 * a.y * d.x * d.y + a.z * d.y * d.y + 2.0 * (b.x * d.x + b.y * d.y) + b.z;
	return 1.0 / sqrt(1.0 + max(s, 0.0) / (EPS_D * EPS_D));
}

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec3 j0a = TENSOR_SCALE * sampleClamped(texTensor0, st).xyz;
	vec3 j0b = TENSOR_SCALE * sampleClamped(texTensor1, st).xyz;
	vec3 j1a = TENSOR_SCALE * sampleClamped(texTensor2, st).xyz;
	vec3 j1b = TENSOR_SCALE * sampleClamped(texTensor3, st).xyz;

	vec2 w = sampleClamped(texUVField, st).xy;
	vec2 d = sampleClamped(texDUVField, st).xy;

	float psi0 = robustWeight(j0a, j0b, d);
	float psi1 = betav4.x * robustWeight(j1a, j1b, d);
	vec3 a = psi0 * j0a + psi1 * j1a;
	vec2 b = psi0 * j0b.xy + psi1 * j1b.xy;

	// neighbours left, right, up, down and their smoothness weights (mean of the two pixels)
	vec2 nb[4] = vec2[4](st - vec2(dxy.x, 0.0), st + vec2(dxy.x, 0.0), st - vec2(0.0, dxy.y), st + vec2(0.0, dxy.y));
	float phi = sampleClamped(texPhi3, st).x;
	vec4 g = 0.5 * alphav4 * (vec4(phi) + vec4(sampleClamped(texPhi3, nb[0]).x, sampleClamped(texPhi3, nb[1]).x,
		sampleClamped(texPhi3, nb[2]).x, sampleClamped(texPhi3, nb[3]).x));
	vec2 rhs = -b;
	for (int i = 0; i < 4; i++)
		rhs += g[i] * (sampleClamped(texUVField, nb[i]).xy + sampleClamped(texDUVField, nb[i]).xy - w);
	float gsum = g.x + g.y + g.z + g.w;

	// solve [a11 + gsum, a12; a12, a22 + gsum] dw = rhs
	float m11 = a.x + gsum, m12 = a.y, m22 = a.z + gsum;
	float det = m11 * m22 - m12 * m12;
	vec2 dw = det > 1e-6 ? vec2(m22 * rhs.x - m12 * rhs.y, m11 * rhs.y - m12 * rhs.x) / det : vec2(0.0);

	gl_FragData[0] = vec4(w + dw, 0.0, 0.0);
	gl_FragData[1] = vec4(0.0);
}
