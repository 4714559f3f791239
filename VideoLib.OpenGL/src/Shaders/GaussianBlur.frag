#version 130
// One pass of a separable Gaussian blur: blurs along the input's x axis and writes the result
// transposed (the output is the input's height x width), so a second identical pass blurs along
// the other axis and restores the orientation.
uniform sampler2D inputTex;
uniform float sigma;

void main()
{
    ivec2 size = textureSize(inputTex, 0);
    ivec2 p = ivec2(gl_FragCoord.yx);
    int radius = int(ceil(3.0 * sigma));
    vec4 sum = vec4(0.0);
    float weights = 0.0;
    for (int k = -radius; k <= radius; k++)
    {
        float w = exp(-float(k * k) / (2.0 * sigma * sigma));
        sum += w * texelFetch(inputTex, ivec2(clamp(p.x + k, 0, size.x - 1), p.y), 0);
        weights += w;
    }
    gl_FragColor = sum / weights;
}
