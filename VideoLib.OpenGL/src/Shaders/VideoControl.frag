#version 130
// Shows factor * value + offset of the channels selected by DisplayOptions
// (R 1, G 2, B 4, A 8; AsGrey 16 shows the selected channel as grey).
uniform sampler2D image;
uniform float factor;
uniform float offset;
uniform int display;

void main()
{
    vec4 value = factor * texture(image, gl_TexCoord[0].st) + offset;
    vec4 mask = vec4((display & 1) != 0, (display & 2) != 0, (display & 4) != 0, (display & 8) != 0);
    if ((display & 16) != 0)
        gl_FragColor = vec4(vec3(dot(value, mask) / max(dot(mask, vec4(1.0)), 1.0)), 1.0);
    else if (mask.rgb == vec3(0.0))
        gl_FragColor = vec4(vec3(value.a * mask.a), 1.0);
    else
        gl_FragColor = vec4(value.rgb * mask.rgb, 1.0);
}
