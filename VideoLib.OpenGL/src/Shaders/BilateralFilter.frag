#version 130
// Edge-preserving bilateral filter: neighbours within 2 spatial sigmas are weighted by their distance
// (spatialSigma, pixels) and by their colour difference to the centre (rangeSigma, value units).
uniform sampler2D inputTex;
uniform float spatialSigma;
uniform float rangeSigma;

void main()
{
    ivec2 size = textureSize(inputTex, 0);
    ivec2 p = ivec2(gl_FragCoord.xy);
    vec4 centre = texelFetch(inputTex, p, 0);
    int radius = int(ceil(2.0 * spatialSigma));
    vec4 sum = vec4(0.0);
    float weights = 0.0;
    for (int j = -radius; j <= radius; j++)
        for (int i = -radius; i <= radius; i++)
        {
            vec4 value = texelFetch(inputTex, clamp(p + ivec2(i, j), ivec2(0), size - 1), 0);
            vec3 d = value.rgb - centre.rgb;
            float w = exp(-float(i * i + j * j) / (2.0 * spatialSigma * spatialSigma)
                          - dot(d, d) / (2.0 * rangeSigma * rangeSigma));
            sum += w * value;
            weights += w;
        }
    gl_FragColor = sum / weights;
}
