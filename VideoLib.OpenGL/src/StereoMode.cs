/*
 * Flags describing how a stereo pair is shown: which view to show, swapped views, overlay, row
 * interlacing and anaglyphs. An anaglyph value ORs together three separate fields: a left-eye
 * colour mask, a right-eye colour mask and a bit choosing grey or full colour.
 */
using System;

namespace VideoLib.OpenGL
{
    [Flags]
    public enum StereoMode
    {
        LeftOnly = 2,
        RightOnly = 4,
        SwapViews = 8,
        Overlay = 16,
        RowInterlacedEven = 32,
        GreyAnaglyph = 1 << 20,
        FullColourAnaglyph = 1 << 21,
        /// <summary>
        /// Equals RowInterlacedEven | SwapViews (32 | 8), so HasFlag(RowInterlacedEven) is also
        /// true for odd, and the SwapViews bit tells odd from even.
        /// </summary>
        RowInterlacedOdd = 40,
        /// <summary>
        /// Left-eye colour masks use bits 13 to 15 and right-eye masks use bits 10 to 12, so the
        /// two never overlap.
        /// </summary>
        LeftRed = 1 << 13,
        LeftGreen = 1 << 14,
        LeftBlue = 1 << 15,
        LeftCyan = LeftGreen | LeftBlue,
        LeftYellow = LeftRed | LeftGreen,
        LeftMagenta = LeftRed | LeftBlue,
        RightRed = 1 << 10,
        RightGreen = 1 << 11,
        RightBlue = 1 << 12,
        RightCyan = RightGreen | RightBlue,
        RightYellow = RightRed | RightGreen,
        RightMagenta = RightRed | RightBlue,
        FullColourAnaglyphRedBlue = LeftRed | RightBlue | FullColourAnaglyph,
        /// <summary>
        /// Example: 8192 (LeftRed) | 6144 (RightCyan) | 2097152 (FullColourAnaglyph) = 2111488.
        /// </summary>
        FullColourAnaglyphRedCyan = LeftRed | RightCyan | FullColourAnaglyph,
        FullColourAnaglyphRedGreen = LeftRed | RightGreen | FullColourAnaglyph,
        FullColourAnaglyphGreenRed = LeftGreen | RightRed | FullColourAnaglyph,
        FullColourAnaglyphGreenMagenta = LeftGreen | RightMagenta | FullColourAnaglyph,
        FullColourAnaglyphBlueRed = LeftBlue | RightRed | FullColourAnaglyph,
        FullColourAnaglyphCyanRed = LeftCyan | RightRed | FullColourAnaglyph,
        FullColourAnaglyphMagentaGreen = LeftMagenta | RightGreen | FullColourAnaglyph,
        GreyAnaglyphRedBlue = LeftRed | RightBlue | GreyAnaglyph,
        GreyAnaglyphRedCyan = LeftRed | RightCyan | GreyAnaglyph,
        GreyAnaglyphRedGreen = LeftRed | RightGreen | GreyAnaglyph,
        GreyAnaglyphGreenRed = LeftGreen | RightRed | GreyAnaglyph,
        GreyAnaglyphGreenMagenta = LeftGreen | RightMagenta | GreyAnaglyph,
        GreyAnaglyphBlueRed = LeftBlue | RightRed | GreyAnaglyph,
        GreyAnaglyphCyanRed = LeftCyan | RightRed | GreyAnaglyph,
        GreyAnaglyphMagentaGreen = LeftMagenta | RightGreen | GreyAnaglyph
    }
}
