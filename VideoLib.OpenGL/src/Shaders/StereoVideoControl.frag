#version 130
// Composes a stereo pair by StereoMode: LeftOnly 2, RightOnly 4, SwapViews 8, Overlay 16,
// RowInterlacedEven 32 (with SwapViews: odd), GreyAnaglyph 1<<20, FullColourAnaglyph 1<<21;
// anaglyph colour masks RightRed/Green/Blue 1<<10..12 and LeftRed/Green/Blue 1<<13..15.
uniform sampler2D inputL;
uniform sampler2D inputR;
uniform int stereoMode;
uniform vec2 screenPos;   // screen position of the control's top-left pixel (y down)
uniform float height;     // control height in pixels

void main()
{
    vec4 left = texture(inputL, gl_TexCoord[0].st);
    vec4 right = texture(inputR, gl_TexCoord[0].st);
    if ((stereoMode & 8) != 0)
    {
        vec4 t = left; left = right; right = t;
    }

    if ((stereoMode & 2) != 0)
        gl_FragColor = left;
    else if ((stereoMode & 4) != 0)
        gl_FragColor = right;
    else if ((stereoMode & 16) != 0)
        gl_FragColor = 0.5 * (left + right);
    else if ((stereoMode & 32) != 0)
    {
        // Even screen rows show the left view
        int row = int(screenPos.y) + int(height - gl_FragCoord.y);
        gl_FragColor = (row % 2 == 0) ? left : right;
    }
    else
    {
        if ((stereoMode & (1 << 20)) != 0)
        {
            vec3 luma = vec3(0.299, 0.587, 0.114);
            left = vec4(vec3(dot(left.rgb, luma)), left.a);
            right = vec4(vec3(dot(right.rgb, luma)), right.a);
        }
        vec3 leftMask = vec3((stereoMode & (1 << 13)) != 0, (stereoMode & (1 << 14)) != 0, (stereoMode & (1 << 15)) != 0);
        vec3 rightMask = vec3((stereoMode & (1 << 10)) != 0, (stereoMode & (1 << 11)) != 0, (stereoMode & (1 << 12)) != 0);
        gl_FragColor = vec4(left.rgb * leftMask + right.rgb * rightMask, 1.0);
    }
}
