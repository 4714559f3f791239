/*
 * Describes a pixel format as bit flags: an element-type bit, a channel-layout bit and an optional
 * Alpha bit. TypeMask and LayoutMask extract the first two parts, and each named common format is
 * just such a combination.
 */
namespace VideoLib.Frames
{
    public enum PixelFormat
    {
        Unknown = 0,
        /// <summary>
        /// Equal to Unknown, so both names mean no type and no layout bits.
        /// </summary>
        None = 0,

        // element types
        Byte = 1,
        Short = 2,
        Int = 4,
        Single = 8,
        Double = 16,
        Half = 32,
        TypeMask = Byte | Short | Int | Single | Double | Half,

        // channel layouts
        Grey = 1024,
        RGB = 2048,
        BGR = 4096,
        ARGB = 8192,
        RGBA = 16384,
        ABGR = 32768,
        BGRA = 65536,
        LayoutMask = Grey | RGB | BGR | ARGB | RGBA | ABGR | BGRA,

        Alpha = 1048576,

        ThreeColours = RGB | BGR,
        FourColours = ARGB | RGBA | ABGR | BGRA,

        // common formats
        Grey8 = Grey | Byte,
        Grey16 = Grey | Short,
        Float = Grey | Single,
        BGR24 = BGR | Byte,
        /// <summary>
        /// BGR32 and BGRA32 share the four-channel layout and differ only in the Alpha bit. The
        /// same pattern holds for the other X and A float pairs.
        /// </summary>
        BGR32 = BGRA | Byte,
        BGRA32 = BGRA | Byte | Alpha,
        RGB24 = RGB | Byte,
        RGB32 = RGBA | Byte,
        RGBA32 = RGBA | Byte | Alpha,
        FloatBGR = BGR | Single,
        FloatBGRX = BGRA | Single,
        FloatBGRA = BGRA | Single | Alpha,
        FloatRGB = RGB | Single,
        FloatRGBX = RGBA | Single,
        FloatRGBA = RGBA | Single | Alpha,
    }
}
