#version 130
// Joint bilateral filter: smooths 'values' with spatial weights (spatialSigma, pixels) and range
// weights taken from the colour differences in 'edges' (rangeSigma, value units).
uniform sampler2D edges;
uniform sampler2D values;
uniform float spatialSigma;
uniform float rangeSigma;

void main()
{
    ivec2 size = textureSize(values, 0);
    ivec2 p = ivec2(gl_FragCoord.xy);
    vec3 centre = texelFetch(edges, p, 0).rgb;
    int radius = int(ceil(2.0 * spatialSigma));
    vec4 sum = vec4(0.0);
    float weights = 0.0;
    for (int j = -radius; j <= radius; j++)
        for (int i = -radius; i <= radius; i++)
        {
            ivec2 q = clamp(p + ivec2(i, j), ivec2(0), size - 1);
            vec3 d = texelFetch(edges, q, 0).rgb - centre;
            float w = exp(-float(i * i + j * j) / (2.0 * spatialSigma * spatialSigma)
                          - dot(d, d) / (2.0 * rangeSigma * rangeSigma));
            sum += w * texelFetch(values, q, 0);
            weights += w;
        }
    gl_FragColor = sum / weights;
}
