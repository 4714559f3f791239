#version 130
// Running average: weight * current + (1 - weight) * previous average.
uniform sampler2D current;
uniform sampler2D previous;
uniform float weight;

void main()
{
    ivec2 p = ivec2(gl_FragCoord.xy);
    gl_FragColor = mix(texelFetch(previous, p, 0), texelFetch(current, p, 0), weight);
}
