/* Stand-in for ffmpeg's decoder and scaler (avcodec-55.dll, avutil-52.dll, swscale-2.dll and
 * avformat-55.dll's av_register_all). Its one decoder, registered as H.264, reads the phone
 * stand-in's raw frames: width and height (16-bit big-endian), then 8-bit gray pixels row by
 * row. The scaler turns gray pictures into BGR24, nearest pixel. Structures as libavcodec 55 lays
 * them out on 64-bit, as far as the library reads them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { AV_CODEC_ID_H264 = 28, AV_PIX_FMT_BGR24 = 3, AV_PIX_FMT_GRAY8 = 8 };
#define AVERROR_EINVAL (-22)
#define AVERROR_ENOMEM (-12)
#define AVERROR_INVALIDDATA (-1094995529)

typedef struct { int id; } AVCodec;
typedef struct { const AVCodec *codec; int open; uint8_t *pixels; size_t capacity; } AVCodecContext;
typedef struct {
    uint8_t *data[8];
    int linesize[8];
    uint8_t **extended_data;
    int width, height, nb_samples, format;
} AVFrame;
typedef struct {
    void *buf;
    int64_t pts, dts;
    uint8_t *data;
    int size, stream_index, flags;
    void *side_data;
    int side_data_elems, duration;
    void (*destruct)(void *);
    void *priv;
    int64_t pos, convergence_duration;
} AVPacket;
typedef struct { uint8_t *data[8]; int linesize[8]; } AVPicture;
typedef struct { int srcW, srcH, srcFormat, dstW, dstH, dstFormat; } SwsContext;

static int registered;

void av_register_all(void) { registered = 1; }
void av_free(void *p) { free(p); }

AVCodec *avcodec_find_decoder(int id)
{
    static AVCodec h264 = { AV_CODEC_ID_H264 };
    return registered && id == AV_CODEC_ID_H264 ? &h264 : 0;
}

AVCodecContext *avcodec_alloc_context3(const AVCodec *codec)
{
    AVCodecContext *context = calloc(1, sizeof *context);
    context->codec = codec;
    return context;
}

int avcodec_open2(AVCodecContext *context, const AVCodec *codec, void **options)
{
    if (!context || !codec)
        return AVERROR_EINVAL;
    context->codec = codec;
    context->open = 1;
    return 0;
}

int avcodec_close(AVCodecContext *context)
{
    free(context->pixels);
    context->pixels = 0;
    context->capacity = 0;
    context->open = 0;
    return 0;
}

AVFrame *avcodec_alloc_frame(void) { return calloc(1, sizeof(AVFrame)); }

void avcodec_free_frame(AVFrame **frame)
{
    free(*frame);
    *frame = 0;
}

void av_init_packet(AVPacket *packet)
{
    packet->buf = 0;
    packet->pts = packet->dts = INT64_MIN;
    packet->pos = -1;
    packet->stream_index = packet->flags = packet->duration = packet->side_data_elems = 0;
    packet->side_data = 0;
    packet->destruct = 0;
    packet->priv = 0;
    packet->convergence_duration = 0;
}

int avcodec_decode_video2(AVCodecContext *context, AVFrame *frame, int *gotPicture, const AVPacket *packet)
{
    int w, h;
    *gotPicture = 0;
    if (!context->open)
        return AVERROR_EINVAL;
    if (packet->size < 4)
        return AVERROR_INVALIDDATA;
    w = packet->data[0] << 8 | packet->data[1];
    h = packet->data[2] << 8 | packet->data[3];
    if (w == 0 || h == 0 || packet->size < 4 + w * h)
        return AVERROR_INVALIDDATA;
    if (context->capacity < (size_t)w * h) {
        free(context->pixels);
        context->capacity = (size_t)w * h;
        context->pixels = malloc(context->capacity);
    }
    memcpy(context->pixels, packet->data + 4, (size_t)w * h);
    memset(frame->data, 0, sizeof frame->data);
    memset(frame->linesize, 0, sizeof frame->linesize);
    frame->data[0] = context->pixels;
    frame->linesize[0] = w;
    frame->extended_data = frame->data;
    frame->width = w;
    frame->height = h;
    frame->format = AV_PIX_FMT_GRAY8;
    *gotPicture = 1;
    return packet->size;
}

int avpicture_alloc(AVPicture *picture, int format, int w, int h)
{
    memset(picture, 0, sizeof *picture);
    if (format != AV_PIX_FMT_BGR24 || w <= 0 || h <= 0)
        return AVERROR_EINVAL;
    if (!(picture->data[0] = malloc((size_t)w * h * 3)))
        return AVERROR_ENOMEM;
    picture->linesize[0] = w * 3;
    return 0;
}

void avpicture_free(AVPicture *picture) { free(picture->data[0]); }

SwsContext *sws_getCachedContext(SwsContext *context, int srcW, int srcH, int srcFormat, int dstW, int dstH,
                                 int dstFormat, int flags, void *srcFilter, void *dstFilter, const double *param)
{
    if (srcFormat != AV_PIX_FMT_GRAY8 || dstFormat != AV_PIX_FMT_BGR24 || srcW <= 0 || srcH <= 0 || dstW <= 0 || dstH <= 0) {
        free(context);
        return 0;
    }
    if (!context)
        context = malloc(sizeof *context);
    *context = (SwsContext){ srcW, srcH, srcFormat, dstW, dstH, dstFormat };
    return context;
}

int sws_scale(SwsContext *c, const uint8_t *const src[], const int srcStride[], int srcSliceY, int srcSliceH,
              uint8_t *const dst[], const int dstStride[])
{
    int rows = 0;
    for (int y = 0; y < c->dstH; y++) {
        int sy = y * c->srcH / c->dstH;
        if (sy < srcSliceY || sy >= srcSliceY + srcSliceH)
            continue;
        for (int x = 0; x < c->dstW; x++)
            memset(dst[0] + y * dstStride[0] + x * 3, src[0][(sy - srcSliceY) * srcStride[0] + x * c->srcW / c->dstW], 3);
        rows++;
    }
    return rows;
}
