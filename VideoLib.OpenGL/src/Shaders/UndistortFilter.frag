#version 130
// Removes lens distortion by inverse mapping, with the camera model of the calibration files
// (fc, cc, alpha_c, kc as the Camera Calibration Toolbox writes them: kc = radial k1, k2,
// tangential p1, p2, radial k3; pixel coordinates start at the centre of the top-left pixel).
uniform sampler2D inputTex;
uniform vec2 fc;
uniform vec2 cc;
uniform float ac;
uniform float kc[5];

void main()
{
    // Normalised coordinates of this (undistorted) output pixel
    vec2 pixel = gl_FragCoord.xy - 0.5;
    vec2 x;
    x.y = (pixel.y - cc.y) / fc.y;
    x.x = (pixel.x - cc.x) / fc.x - ac * x.y;

    // Where the lens put it
    float r2 = dot(x, x);
    float radial = 1.0 + kc[0] * r2 + kc[1] * r2 * r2 + kc[4] * r2 * r2 * r2;
    vec2 tangential = vec2(2.0 * kc[2] * x.x * x.y + kc[3] * (r2 + 2.0 * x.x * x.x),
                           kc[2] * (r2 + 2.0 * x.y * x.y) + 2.0 * kc[3] * x.x * x.y);
    vec2 d = x * radial + tangential;

    vec2 source = vec2(fc.x * (d.x + ac * d.y) + cc.x, fc.y * d.y + cc.y);
    gl_FragColor = texture(inputTex, (source + 0.5) / vec2(textureSize(inputTex, 0)));
}
