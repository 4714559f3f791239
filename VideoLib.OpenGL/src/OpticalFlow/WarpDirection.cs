/*
 * Four warp modes: source or target side, each interpolating or extrapolating.
 */
using OpenTK.Graphics.OpenGL;

namespace VideoLib.OpenGL.OpticalFlow
{
    public enum WarpDirection
    {
        SourceInterpolate,
        SourceExtrapolate,
        TargetInterpolate,
        TargetExtrapolate
    }
}
