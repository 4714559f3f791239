/*
 * Defines the bit sets that set up a capture: resolution and frame-rate flags combined in one
 * value, stream selection flags, and the wait policy that Process uses. The per-stream mode enums
 * reuse the Modes bit values, so KinectSource can cast them to Modes and decode width, height and
 * rate.
 */
using System;

namespace VideoLib.OpenNI
{
    [Flags]
    public enum Modes
    {
        /// <summary>
        /// Resolutions use the low bits and rates start at bit 16, so one value holds one of each
        /// without overlap; for example, VGA | Fps30 is 0x40002.
        /// </summary>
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
    /// WaitAny and DropFrames both wait for any generator to update, and DropFrames may then retry
    /// until the depth and image or IR timestamps match. WaitAnd waits for all generators.
    /// </summary>
    public enum SyncMode
    {
        WaitAny,
        WaitAnd,
        DropFrames,
        // The device delivers depth and image frames in step, so Process waits for all without dropping any.
        Hardware
    }

    /// <summary>
    /// Each preset combines one resolution with one rate. DepthModes offers no SXGA_15fps preset.
    /// </summary>
    [Flags]
    public enum ImageModes
    {
        RESOLUTION_320X240 = (int)Modes.QVGA,
        RESOLUTION_640X480 = (int)Modes.VGA,
        RESOLUTION_1280X1024 = (int)Modes.SXGA,
        RESOLUTION_1600X1200 = (int)Modes.UXGA,
        FRAMERATE_15HZ = (int)Modes.Fps15,
        FRAMERATE_25HZ = (int)Modes.Fps25,
        FRAMERATE_30HZ = (int)Modes.Fps30,
        FRAMERATE_60HZ = (int)Modes.Fps60,
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30),
        SXGA_15fps = (int)(Modes.SXGA | Modes.Fps15)
    }

    [Flags]
    public enum DepthModes
    {
        RESOLUTION_320X240 = (int)Modes.QVGA,
        RESOLUTION_640X480 = (int)Modes.VGA,
        RESOLUTION_1280X1024 = (int)Modes.SXGA,
        RESOLUTION_1600X1200 = (int)Modes.UXGA,
        FRAMERATE_15HZ = (int)Modes.Fps15,
        FRAMERATE_25HZ = (int)Modes.Fps25,
        FRAMERATE_30HZ = (int)Modes.Fps30,
        FRAMERATE_60HZ = (int)Modes.Fps60,
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30)

    }

    [Flags]
    public enum IRModes
    {
        RESOLUTION_320X240 = (int)Modes.QVGA,
        RESOLUTION_640X480 = (int)Modes.VGA,
        RESOLUTION_1280X1024 = (int)Modes.SXGA,
        RESOLUTION_1600X1200 = (int)Modes.UXGA,
        FRAMERATE_15HZ = (int)Modes.Fps15,
        FRAMERATE_25HZ = (int)Modes.Fps25,
        FRAMERATE_30HZ = (int)Modes.Fps30,
        FRAMERATE_60HZ = (int)Modes.Fps60,
        VGA_30fps = (int)(Modes.VGA | Modes.Fps30),
        SXGA_15fps = (int)(Modes.SXGA | Modes.Fps15)
    }
}
