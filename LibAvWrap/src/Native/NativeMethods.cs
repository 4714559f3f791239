/*
 * The native import table of LibAvWrap: the libav calls the wrapper makes, bound by [DllImport] to
 * Debian's FFmpeg 5.1 libraries. The wrapper was written against the old libav API; where 5.1 has
 * removed a call, the member of the old name does its job with the 5.1 calls (encode and decode
 * through send/receive, av_close_input_file through avformat_close_input, and so on).
 */
using System;
using System.Runtime.InteropServices;

internal static unsafe class NativeMethods
{
    const string AvCodec = "libavcodec.so.59";
    const string AvFormat = "libavformat.so.59";
    const string AvUtil = "libavutil.so.57";
    const string SwScale = "libswscale.so.6";

    internal const int AVERROR_EAGAIN = -11;
    internal const int AVERROR_EOF = -541478725;
    internal const int AV_PKT_FLAG_KEY = 1;

    // libavutil
    [DllImport(AvUtil)] internal static extern AVFrame* av_frame_alloc();
    [DllImport(AvUtil)] internal static extern void av_frame_free(AVFrame** frame);
    [DllImport(AvUtil)] internal static extern void av_free(void* ptr);
    [DllImport(AvUtil)] internal static extern void* av_malloc(UIntPtr size);
    [DllImport(AvUtil)] internal static extern sbyte* av_strdup(string s);
    [DllImport(AvUtil)] internal static extern int av_image_get_buffer_size(PixelFormat fmt, int w, int h, int align);
    [DllImport(AvUtil)] internal static extern int av_image_fill_arrays(byte** dst_data, int* dst_linesize, byte* src, PixelFormat fmt, int w, int h, int align);
    [DllImport(AvUtil)] internal static extern int av_strerror(int errnum, byte* errbuf, UIntPtr errbuf_size);
    [DllImport(AvUtil)] internal static extern int av_log_get_level();
    [DllImport(AvUtil)] internal static extern void av_log_set_level(int level);
    [DllImport(AvUtil)] static extern int av_channel_layout_copy(void* dst, void* src);
    [DllImport(AvUtil)] static extern int av_samples_get_buffer_size(int* linesize, int nb_channels, int nb_samples, int sample_fmt, int align);

    // libavcodec
    [DllImport(AvCodec)] internal static extern AVCodecContext* avcodec_alloc_context3(AVCodec* codec);
    [DllImport(AvCodec)] internal static extern void avcodec_free_context(AVCodecContext** ctx);
    [DllImport(AvCodec)] internal static extern int avcodec_parameters_to_context(AVCodecContext* ctx, AVCodecParameters* par);
    [DllImport(AvCodec)] internal static extern int avcodec_parameters_from_context(AVCodecParameters* par, AVCodecContext* ctx);
    [DllImport(AvCodec)] internal static extern AVCodec* avcodec_find_decoder(CodecID id);
    [DllImport(AvCodec)] internal static extern AVCodec* avcodec_find_encoder(CodecID id);
    [DllImport(AvCodec)] static extern int avcodec_open2(AVCodecContext* ctx, AVCodec* codec, IntPtr options);
    [DllImport(AvCodec)] internal static extern int avcodec_close(AVCodecContext* ctx);
    [DllImport(AvCodec)] static extern int avcodec_send_frame(AVCodecContext* ctx, AVFrame* frame);
    [DllImport(AvCodec)] static extern int avcodec_receive_packet(AVCodecContext* ctx, AVPacket* pkt);
    [DllImport(AvCodec)] static extern int avcodec_send_packet(AVCodecContext* ctx, AVPacket* pkt);
    [DllImport(AvCodec)] static extern int avcodec_receive_frame(AVCodecContext* ctx, AVFrame* frame);
    [DllImport(AvCodec)] static extern int avcodec_fill_audio_frame(AVFrame* frame, int nb_channels, int sample_fmt, byte* buf, int buf_size, int align);
    [DllImport(AvCodec)] internal static extern AVPacket* av_packet_alloc();
    [DllImport(AvCodec)] internal static extern void av_packet_free(AVPacket** pkt);
    [DllImport(AvCodec)] internal static extern void av_packet_unref(AVPacket* pkt);
    [DllImport(AvCodec)] internal static extern void av_packet_rescale_ts(AVPacket* pkt, AVRational tb_src, AVRational tb_dst);

    // libavformat
    [DllImport(AvFormat)] internal static extern AVFormatContext* avformat_alloc_context();
    [DllImport(AvFormat)] internal static extern void avformat_free_context(AVFormatContext* s);
    [DllImport(AvFormat)] internal static extern int avformat_open_input(AVFormatContext** ps, string url, IntPtr fmt, IntPtr options);
    [DllImport(AvFormat)] static extern void avformat_close_input(AVFormatContext** s);
    [DllImport(AvFormat)] static extern int avformat_find_stream_info(AVFormatContext* s, IntPtr options);
    [DllImport(AvFormat)] static extern AVStream* avformat_new_stream(AVFormatContext* s, AVCodec* c);
    [DllImport(AvFormat)] static extern void av_dump_format(AVFormatContext* s, int index, sbyte* url, int is_output);
    [DllImport(AvFormat)] internal static extern int av_read_frame(AVFormatContext* s, AVPacket* pkt);
    [DllImport(AvFormat)] internal static extern int av_write_frame(AVFormatContext* s, AVPacket* pkt);
    [DllImport(AvFormat)] static extern int avformat_write_header(AVFormatContext* s, IntPtr options);
    [DllImport(AvFormat)] internal static extern int av_write_trailer(AVFormatContext* s);
    [DllImport(AvFormat)] internal static extern AVOutputFormat* av_guess_format(string short_name, string filename, string mime_type);
    [DllImport(AvFormat)] internal static extern int avio_open(ByteIOContext** s, string url, int flags);
    [DllImport(AvFormat)] internal static extern int avio_closep(ByteIOContext** s);

    // libswscale
    [DllImport(SwScale)] static extern SwsContext* sws_getContext(int srcW, int srcH, PixelFormat srcFormat,
        int dstW, int dstH, PixelFormat dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param);
    [DllImport(SwScale)] internal static extern int sws_scale(SwsContext* c, byte** srcSlice, int* srcStride,
        int srcSliceY, int srcSliceH, byte** dst, int* dstStride);
    [DllImport(SwScale)] internal static extern void sws_freeContext(SwsContext* c);

    /// <summary>
    /// The wrapper passes 0 for the three filter/parameter pointers; they go to libswscale as
    /// 64-bit null pointers.
    /// </summary>
    internal static SwsContext* sws_getContext(int srcW, int srcH, PixelFormat srcFormat,
        int dstW, int dstH, PixelFormat dstFormat, int flags, int srcFilter, int dstFilter, int param)
    {
        return sws_getContext(srcW, srcH, srcFormat, dstW, dstH, dstFormat, flags,
                              (IntPtr)srcFilter, (IntPtr)dstFilter, (IntPtr)param);
    }

    // The old calls, done with the 5.1 ones.

    internal static AVFrame* avcodec_alloc_frame()
    {
        return av_frame_alloc();
    }

    /// <summary>A frame is freed with its reference-counted buffers (decoded pictures).</summary>
    internal static void av_free(AVFrame* frame)
    {
        av_frame_free(&frame);
    }

    /// <summary>A format context is freed with its streams and file name.</summary>
    internal static void av_free(AVFormatContext* s)
    {
        avformat_free_context(s);
    }

    internal static int avcodec_open(AVCodecContext* ctx, AVCodec* codec)
    {
        return avcodec_open2(ctx, codec, IntPtr.Zero);
    }

    /// <summary>
    /// Sends one picture (null flushes the encoder) and takes back at most one packet, which is
    /// copied into buf. Returns the bytes written, 0 when the encoder holds the picture back or has
    /// nothing left, -1 when the packet does not fit, or a negative error code. As in the old API
    /// the caller gives no timestamps: each picture is numbered in the order it comes. The packet
    /// stays in ctx->opaque for its timestamps and key flag until the next call.
    /// </summary>
    internal static int avcodec_encode_video(AVCodecContext* ctx, byte* buf, int buf_size, AVFrame* pict)
    {
        if (pict != null)
        {
            pict->pts = ctx->frame_number;
        }
        return Encode(ctx, buf, buf_size, pict);
    }

    /// <summary>
    /// Encodes one frame of ctx->frame_size samples per channel, in the codec's sample format.
    /// </summary>
    internal static int avcodec_encode_audio(AVCodecContext* ctx, byte* buf, int buf_size, short* samples)
    {
        AVFrame* frame = av_frame_alloc();
        frame->nb_samples = ctx->frame_size;
        frame->format = ctx->sample_fmt;
        av_channel_layout_copy(&frame->ch_layout, &ctx->ch_layout);
        int channels = ctx->ch_layout_nb_channels;
        int size = av_samples_get_buffer_size(null, channels, ctx->frame_size, ctx->sample_fmt, 1);
        int res = avcodec_fill_audio_frame(frame, channels, ctx->sample_fmt, (byte*)samples, size, 1);
        if (res >= 0)
        {
            res = Encode(ctx, buf, buf_size, frame);
        }
        av_frame_free(&frame);
        return res;
    }

    static int Encode(AVCodecContext* ctx, byte* buf, int buf_size, AVFrame* frame)
    {
        int res = avcodec_send_frame(ctx, frame);
        if (res < 0 && res != AVERROR_EOF)
        {
            return res;
        }

        if (ctx->opaque == null)
        {
            ctx->opaque = av_packet_alloc();
        }
        AVPacket* pkt = ctx->opaque;
        av_packet_unref(pkt);

        res = avcodec_receive_packet(ctx, pkt);
        if (res == AVERROR_EAGAIN || res == AVERROR_EOF)
        {
            return 0;
        }
        if (res < 0)
        {
            return res;
        }
        if (pkt->size > buf_size)
        {
            return -1;
        }
        Buffer.MemoryCopy(pkt->data, buf, buf_size, pkt->size);
        return pkt->size;
    }

    /// <summary>
    /// Decodes one packet (an empty packet drains the decoder at the end of the file) and takes
    /// back at most one picture.
    /// </summary>
    internal static int avcodec_decode_video(AVCodecContext* ctx, AVFrame* picture, int* got_picture, AVPacket* pkt)
    {
        AVPacket* input = (pkt->data == null && pkt->size == 0) ? null : pkt;
        int sent = avcodec_send_packet(ctx, input);
        if (sent < 0 && sent != AVERROR_EAGAIN && sent != AVERROR_EOF)
        {
            *got_picture = 0;
            return sent;
        }

        int res = avcodec_receive_frame(ctx, picture);
        *got_picture = res >= 0 ? 1 : 0;
        if (sent == AVERROR_EAGAIN && res >= 0)
        {
            // The decoder was full: the picture just taken made room for this packet.
            sent = avcodec_send_packet(ctx, input);
        }
        if (res < 0 && res != AVERROR_EAGAIN && res != AVERROR_EOF)
        {
            return res;
        }
        return sent < 0 && sent != AVERROR_EOF ? sent : pkt->size;
    }

    /// <summary>
    /// Points the frame's planes and line sizes at buf for a w by h picture in fmt, rows packed
    /// with no padding.
    /// </summary>
    internal static int avpicture_fill(AVPicture* picture, byte* buf, PixelFormat fmt, int w, int h)
    {
        return av_image_fill_arrays(&picture->data0, &picture->linesize0, buf, fmt, w, h, 1);
    }

    internal static void av_free_packet(AVPacket* pkt)
    {
        av_packet_unref(pkt);
    }

    /// <summary>Frees a packet that av_packet_alloc made (the old C++ delete).</summary>
    internal static void delete(AVPacket* pkt)
    {
        av_packet_free(&pkt);
    }

    internal static void av_close_input_file(AVFormatContext* s)
    {
        avformat_close_input(&s);
    }

    internal static AVStream* av_new_stream(AVFormatContext* s, int id)
    {
        AVStream* st = avformat_new_stream(s, null);
        if (st != null)
        {
            st->id = id;
        }
        return st;
    }

    internal static void dump_format(AVFormatContext* s, int index, sbyte* url, int is_output)
    {
        av_dump_format(s, index, url, is_output);
    }

    internal static int av_find_stream_info(AVFormatContext* s)
    {
        return avformat_find_stream_info(s, IntPtr.Zero);
    }

    /// <summary>Muxer parameters are gone in 5.1; there is nothing to set.</summary>
    internal static int av_set_parameters(AVFormatContext* s, AVFormatParameters* ap)
    {
        return 0;
    }

    internal static int av_write_header(AVFormatContext* s)
    {
        return avformat_write_header(s, IntPtr.Zero);
    }
}
