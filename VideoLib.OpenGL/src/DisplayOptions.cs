using System;

namespace VideoLib.OpenGL
{
    [Flags]
    public enum DisplayOptions
    {
        R = 1,
        G = 2,
        B = 4,
        A = 8,
        AsGrey = 16,
        RG = R | G,
        RB = R | B,
        GB = G | B,
        RGB = R | G | B,
        RGBA = R | G | B | A,
        GreyR = AsGrey | R,
        GreyG = AsGrey | G,
        GreyB = AsGrey | B,
        GreyA = AsGrey | A,
        /// <summary>Only the first two channels (u, v), shown in red and green.</summary>
        OnlyUV = R | G
    }
}
