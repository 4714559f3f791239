#version 150 compatibility
uniform sampler2D src;

vec3 lab2rgb(vec3 lab);

void main()
{
	gl_FragColor = vec4(lab2rgb(texture(src, gl_TexCoord[0].st).rgb), 1.0);
}
