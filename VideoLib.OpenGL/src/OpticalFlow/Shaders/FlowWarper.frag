#version 130
// Warps an image along the flow (in pixels, source(x) = target(x + flow), y along t, the rows of the image).
// warpDirection: 0 SourceInterpolate (the source moves toward the target), 1 SourceExtrapolate (away from it),
// 2 TargetInterpolate (the target moves back toward the source), 3 TargetExtrapolate (away from it).
// magnitude 1 warps the whole way.

uniform sampler2D image;
uniform sampler2D flow;
uniform int warpDirection;
uniform float magnitude;

void main()
{
	vec2 st = gl_TexCoord[0].st;
	vec2 d = magnitude * texture2D(flow, st).xy / vec2(textureSize(flow, 0));
	if (warpDirection == 0 || warpDirection == 3)
		d = -d;
	gl_FragColor = texture2D(image, st + d);
}
