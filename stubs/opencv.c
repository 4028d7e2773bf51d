/* Stand-in for OpenCV's core library (opencv_core300.dll): the cv::Mat calls that the bridge
 * makes, on OpenCV 3's Mat layout on 64-bit. CopyMat gives the target its own copy of the
 * pixels; ReleaseMatData drops the target's reference to them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int refcount, reserved[3]; } MatData;
typedef struct {
    int flags, dims, rows, cols;
    uint8_t *data, *datastart, *dataend, *datalimit;
    void *allocator;
    MatData *u;
    int *sizep;
    size_t *stepp;
    size_t stepbuf[2];
} Mat;

#define MAGIC_VAL 0x42FF0000
#define CONTINUOUS_FLAG 0x4000
#define TYPE_MASK 0xFFF

static size_t element_size(int flags)
{
    static const size_t depth[] = { 1, 1, 2, 2, 4, 4, 8, 2 };
    return depth[flags & 7] * (((flags >> 3) & 511) + 1);
}

void ReleaseMatData(Mat *m)
{
    if (m->u && --m->u->refcount == 0)
        free(m->u);
    m->u = 0;
    m->data = m->datastart = m->dataend = m->datalimit = 0;
    m->rows = m->cols = 0;
}

Mat *CopyMat(Mat *dst, const Mat *src)
{
    size_t esz = element_size(src->flags), row = (size_t)src->cols * esz;
    if (dst == src)
        return dst;
    if (!(dst->u && dst->u->refcount == 1 && dst->rows == src->rows && dst->cols == src->cols &&
          (dst->flags & TYPE_MASK) == (src->flags & TYPE_MASK))) {
        ReleaseMatData(dst);
        if (src->rows > 0 && row > 0) {
            dst->u = malloc(sizeof(MatData) + src->rows * row);
            dst->u->refcount = 1;
            dst->data = (uint8_t *)(dst->u + 1);
        }
    }
    for (int y = 0; y < src->rows; y++)
        memcpy(dst->data + y * row, src->data + y * src->stepp[0], row);
    dst->flags = MAGIC_VAL | CONTINUOUS_FLAG | (src->flags & TYPE_MASK);
    dst->dims = 2;
    dst->rows = src->rows;
    dst->cols = src->cols;
    dst->datastart = dst->data;
    dst->dataend = dst->datalimit = dst->data + src->rows * row;
    dst->allocator = 0;
    dst->sizep = &dst->rows;
    dst->stepp = dst->stepbuf;
    dst->stepbuf[0] = row;
    dst->stepbuf[1] = esz;
    return dst;
}

void FastFree(void *p) { free(p); }
