/*
 * The libav enums and flags of the wrapper's API, with the values of FFmpeg 5.1 (AVPixelFormat,
 * AVCodecID, AVMediaType, AV_CODEC_FLAG_*, SWS_*).
 */
namespace LibAvWrap
{
    using System;

    /// <summary>
    /// The numbers are libav's own pixel format values, so the gaps are formats this enum does not
    /// name. A value read back from libav may therefore have no name here.
    /// </summary>
    public enum PixelFormat
    {
        Unknown = -1,
        Yuv420P = 0,
        Yuyv422 = 1,
        Rgb24 = 2,
        Bgr24 = 3,
        Yuv422P = 4,
        Yuv444P = 5,
        Gray = 8,
        Yuvj420P = 12,
        Argb = 25,
        Rgba32 = 26,
        Abgr = 27,
        Bgra32 = 28,
        Gray16Be = 29,
        Gray16Le = 30,
    }

    public enum CodecID
    {
        NONE = 0,
        MPEG1VIDEO = 1,
        MPEG2VIDEO = 2,
        H263 = 4,
        MJPEG = 7,
        MPEG4 = 12,
        RAWVIDEO = 13,
        MSMPEG4V3 = 16,
        HUFFYUV = 25,
        H264 = 27,
        THEORA = 30,
        FFV1 = 33,
        PNG = 61,
        VP8 = 139,
        VP9 = 167,
        HEVC = 173,
        AV1 = 226,
        /// <summary>
        /// Audio codec IDs start at 65536 (0x10000). 86016 is 0x15000, so MP2, MP3, AAC and the
        /// rest follow on from there.
        /// </summary>
        PCM_S16LE = 65536,
        MP2 = 86016,
        MP3 = 86017,
        AAC = 86018,
        AC3 = 86019,
        VORBIS = 86021,
        OPUS = 86076,
    }

    /// <summary>
    /// GetCodecTypeForStream casts the stream's native codec_type straight to this enum, so each
    /// value must equal libav's number for that type, down to Unknown at -1.
    /// </summary>
    public enum MediaType
    {
        Unknown = -1,
        Video = 0,
        Audio = 1,
        Data = 2,
        Subtitle = 3,
        Attachment = 4,
    }

    [Flags]
    public enum CodecFlags : uint
    {
        Qscale = 0x2,
        FourMv = 0x4,
        Qpel = 0x10,
        Pass1 = 0x200,
        Pass2 = 0x400,
        Gray = 0x2000,
        Psnr = 0x8000,
        InterlacedDct = 0x40000,
        LowDelay = 0x80000,
        GlobalHeader = 0x400000,
        BitExact = 0x800000,
        ClosedGop = 0x80000000,
    }

    [Flags]
    public enum SwsFlags
    {
        FastBilinear = 0x1,
        Bilinear = 0x2,
        Bicubic = 0x4,
        X = 0x8,
        Point = 0x10,
        Area = 0x20,
        Bicublin = 0x40,
        Gauss = 0x80,
        Sinc = 0x100,
        Lanczos = 0x200,
        Spline = 0x400,
        PrintInfo = 0x1000,
        FullChrHInt = 0x2000,
        AccurateRnd = 0x40000,
    }
}
