#version 150 compatibility
uniform sampler2D src;
uniform float saturation;

vec3 rgb2lab(vec3 c);
vec3 saturateLab(vec3 lab, float saturation);

void main()
{
	gl_FragColor = vec4(saturateLab(rgb2lab(texture(src, gl_TexCoord[0].st).rgb), saturation), 1.0);
}
