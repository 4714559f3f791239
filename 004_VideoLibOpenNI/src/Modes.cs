using System;

namespace VideoLib.OpenNI
{
    /// <summary>
    /// Low bits pick resolution and bits from 16 upward pick frame rate, so one value carries both.
    /// </summary>
    [Flags]
    public enum Modes
    {
        QVGA = 1,
        VGA = 2,
        SXGA = 4,
        UXGA = 8,
        Fps15 = 1 << 16,
        Fps25 = 1 << 17,
        Fps30 = 1 << 18,
        Fps60 = 1 << 19
    }

    [Flags]
    public enum Streams
    {
        Image = 0x01,
        Depth = 0x02,
        IR = 0x04,
        ImageAndDepth = Image | Depth,
        IRAndDepth = IR | Depth
    }

    /// <summary>
    /// WaitAny emits on any generator update, WaitAnd waits for all, DropFrames also discards
    /// unaligned pairs.
    /// </summary>
    public enum SyncMode
    {
        WaitAny,
        WaitAnd,
        DropFrames
    }

    /// <summary>
    /// Per-stream mode values are Modes combinations so they can be cast to Modes for decoding.
    /// </summary>
    public enum ImageModes
    {
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30),
        SXGA_15fps = (int)(Modes.SXGA | Modes.Fps15)
    }

    public enum DepthModes
    {
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30)

    }

    public enum IRModes
    {
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30),
        SXGA_15fps = (int)(Modes.SXGA | Modes.Fps15)
    }
}
