#version 130
// Adds the increment to the flow: [0] = uv + duv, [1] = 0.

uniform sampler2D texUVField;
uniform sampler2D texDUVField;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	gl_FragData[0] = vec4(texture2D(texUVField, st).xy + texture2D(texDUVField, st).xy, 0.0, 0.0);
	gl_FragData[1] = vec4(0.0);
}
