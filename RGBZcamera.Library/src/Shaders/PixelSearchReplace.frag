#version 150 compatibility
// Turns the sentinel depth value into a hole: a normalised value of 1.0 or more (the saturated
// 16-bit code 65535, i.e. no valid measurement) becomes 0. Other pixels pass through.
uniform sampler2D inputTex;

void main()
{
	vec4 value = texelFetch(inputTex, ivec2(gl_FragCoord.xy), 0);
	gl_FragColor = value.r >= 1.0 ? vec4(0.0) : value;
}
