#version 130
// Point-samples every factor-th pixel, starting at sampleOffset, without averaging.
uniform sampler2D inputTex;
uniform int factor;
uniform int sampleOffset;

void main()
{
    ivec2 p = ivec2(gl_FragCoord.xy) * factor + sampleOffset;
    gl_FragColor = texelFetch(inputTex, min(p, textureSize(inputTex, 0) - 1), 0);
}
