#version 150 compatibility
// One fragment per sprite: moves the sprite's position (in pixels) along the optical flow.
uniform sampler2D sprites;
uniform sampler2D flow;

void main()
{
	vec2 pos = texelFetch(sprites, ivec2(gl_FragCoord.xy), 0).xy;
	vec2 d = texture(flow, (pos + 0.5) / vec2(textureSize(flow, 0))).xy;
	gl_FragColor = vec4(pos + d, 0.0, 0.0);
}
