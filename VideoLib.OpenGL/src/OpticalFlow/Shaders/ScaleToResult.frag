#version 130
// The full resolution flow in pixels, the output of the optical flow: channels (u, v, u, v), v counted along t
// (the rows of the image), as the visualisers read it. The solver's y steps are negative (-1/h), so its v is turned round.

uniform sampler2D texUVField;
uniform float scale;

void main()
{
	vec2 halfTexel = 0.5 / vec2(textureSize(texUVField, 0));
	vec2 uv = scale * texture2D(texUVField, clamp(gl_TexCoord[0].st, halfTexel, 1.0 - halfTexel)).xy;
	uv.y = -uv.y;
	gl_FragColor = vec4(uv, uv);
}
