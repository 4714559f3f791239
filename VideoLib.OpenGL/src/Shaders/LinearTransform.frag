#version 130
// Per-channel linear transform: factor * value + offset.
uniform sampler2D inputTex;
uniform vec4 factor;
uniform vec4 offset;

void main()
{
    gl_FragColor = factor * texelFetch(inputTex, ivec2(gl_FragCoord.xy), 0) + offset;
}
