/*
 * The native FFmpeg structs and enums that the wrapper reads through pointers. Only the fields the
 * wrapper touches are declared, at their offsets in Debian's FFmpeg 5.1 (libavcodec 59,
 * libavformat 59, libavutil 57, libswscale 6, x86_64). The libraries allocate these structs; the
 * wrapper never takes their size. All of them are internal, so the global PixelFormat here does
 * not clash with the PixelFormat names that callers import.
 */
using System.Runtime.InteropServices;

internal enum PixelFormat { }

internal enum CodecID { }

internal enum AVMediaType { }

[StructLayout(LayoutKind.Sequential)]
internal struct AVRational
{
    public int num;
    public int den;
}

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVFrame
{
    [FieldOffset(0)] public byte* data0;
    [FieldOffset(8)] public byte* data1;
    [FieldOffset(16)] public byte* data2;
    [FieldOffset(24)] public byte* data3;
    [FieldOffset(64)] public int linesize0;
    [FieldOffset(68)] public int linesize1;
    [FieldOffset(72)] public int linesize2;
    [FieldOffset(76)] public int linesize3;
    [FieldOffset(104)] public int width;
    [FieldOffset(108)] public int height;
    [FieldOffset(112)] public int nb_samples;
    [FieldOffset(116)] public int format;
    [FieldOffset(136)] public long pts;
    /// <summary>Start of the 24-byte AVChannelLayout.</summary>
    [FieldOffset(448)] public byte ch_layout;
}

/// <summary>
/// AVPicture is gone in 5.1; the wrapper only ever casts an AVFrame to it, so it has AVFrame's
/// plane arrays at AVFrame's offsets.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVPicture
{
    [FieldOffset(0)] public byte* data0;
    [FieldOffset(64)] public int linesize0;
}

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVCodecContext
{
    [FieldOffset(12)] public AVMediaType codec_type;
    [FieldOffset(24)] public CodecID codec_id;
    /// <summary>User data: the wrapper keeps the encoder's last packet here.</summary>
    [FieldOffset(48)] public AVPacket* opaque;
    [FieldOffset(56)] public long bit_rate;
    [FieldOffset(76)] public int flags;
    [FieldOffset(100)] public AVRational time_base;
    [FieldOffset(116)] public int width;
    [FieldOffset(120)] public int height;
    [FieldOffset(132)] public int gop_size;
    [FieldOffset(136)] public PixelFormat pix_fmt;
    [FieldOffset(160)] public int max_b_frames;
    [FieldOffset(268)] public int mb_decision;
    [FieldOffset(352)] public int sample_rate;
    [FieldOffset(356)] public int channels;
    [FieldOffset(360)] public int sample_fmt;
    [FieldOffset(364)] public int frame_size;
    [FieldOffset(368)] public int frame_number;
    /// <summary>Start of the 24-byte AVChannelLayout, whose second int is nb_channels.</summary>
    [FieldOffset(920)] public byte ch_layout;
    [FieldOffset(924)] public int ch_layout_nb_channels;
}

internal struct AVCodec { }

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVFormatContext
{
    [FieldOffset(16)] public AVOutputFormat* oformat;
    [FieldOffset(32)] public ByteIOContext* pb;
    [FieldOffset(44)] public uint nb_streams;
    [FieldOffset(48)] public AVStream** streams;
    /// <summary>The file name; 5.1 calls it url and keeps it as an av_malloc'ed string.</summary>
    [FieldOffset(56)] public sbyte* filename;
}

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVStream
{
    [FieldOffset(0)] public int index;
    [FieldOffset(4)] public int id;
    [FieldOffset(16)] public AVRational time_base;
    [FieldOffset(208)] public AVCodecParameters* codecpar;
}

[StructLayout(LayoutKind.Explicit)]
internal struct AVCodecParameters
{
    [FieldOffset(0)] public AVMediaType codec_type;
    [FieldOffset(4)] public CodecID codec_id;
}

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVPacket
{
    [FieldOffset(8)] public long pts;
    [FieldOffset(16)] public long dts;
    [FieldOffset(24)] public byte* data;
    [FieldOffset(32)] public int size;
    [FieldOffset(36)] public int stream_index;
    [FieldOffset(40)] public int flags;
}

[StructLayout(LayoutKind.Explicit)]
internal unsafe struct AVOutputFormat
{
    [FieldOffset(0)] public sbyte* name;
    [FieldOffset(8)] public sbyte* long_name;
    [FieldOffset(16)] public sbyte* mime_type;
    [FieldOffset(32)] public CodecID audio_codec;
    [FieldOffset(36)] public CodecID video_codec;
    [FieldOffset(44)] public int flags;
}

/// <summary>Removed in 5.1 (muxer options go to avformat_write_header); only passed as null.</summary>
internal struct AVFormatParameters { }

/// <summary>AVIOContext in 5.1; only its address is used.</summary>
internal struct ByteIOContext { }

internal struct SwsContext { }
