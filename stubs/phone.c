/* Stand-in for WinUSB (winusb.dll) and the Android phone behind it, an accessory that streams
 * its camera. The phone answers the accessory identifiers (vendor request 52) of its app, then
 * talks over two bulk pipes in DLE frames (0x10 0x02 ... 0x10 0x03, 0x10 doubled), each frame a
 * message: category 1, a type, big-endian values. The host's first ping starts its preview
 * (message 8, its model); while streaming it sends frames (message 1) of a scene, a bright
 * square on a dark ground that moves or stands still, as raw 8-bit gray pixels after their width
 * and height; a still request gets a small BMP (message 4). PhoneStub_Act makes it do what a
 * phone does by itself (ping requests, a target change, a full encoder queue, a moving scene,
 * taking its time over each write, being unplugged) and PhoneStub_Get reads its state. */
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "win32.h"

#define MODEL 100
#define OUT_LIMIT (4 << 20)

static struct {
    pthread_mutex_t lock;
    pthread_cond_t cond;
    pthread_t thread;
    int open, identified, previewing, streaming, moving, unplugged, x;
    int width, height, fps, bitrate, zoom, refocus, pong, pings, pingRequested, answered, slow, writing;
    uint32_t timeout;
    char ids[2][64];
    uint8_t *out;
    size_t outLength, outCapacity;
    uint8_t in[256];
    int inLength, inState;
} phone = { PTHREAD_MUTEX_INITIALIZER, PTHREAD_COND_INITIALIZER };

static void put(uint8_t value)
{
    if (phone.outLength == phone.outCapacity) {
        phone.outCapacity = phone.outCapacity ? 2 * phone.outCapacity : 65536;
        phone.out = realloc(phone.out, phone.outCapacity);
    }
    phone.out[phone.outLength++] = value;
}

/* Sends a message to the host: category 1, the type, the payload, DLE-framed. Under the lock. */
static void send_message(int type, const uint8_t *payload, size_t length)
{
    const uint8_t head[2] = { 1, (uint8_t)type };
    put(0x10);
    put(2);
    for (size_t i = 0; i < 2 + length; i++) {
        uint8_t value = i < 2 ? head[i] : payload[i - 2];
        if (value == 0x10)
            put(0x10);
        put(value);
    }
    put(0x10);
    put(3);
    pthread_cond_broadcast(&phone.cond);
}

static void send_value(int type, int value)
{
    uint8_t bytes[4] = { (uint8_t)(value >> 24), (uint8_t)(value >> 16), (uint8_t)(value >> 8), (uint8_t)value };
    send_message(type, bytes, 4);
}

/* The scene's brightness at (x, y) of a w by h picture. */
static uint8_t scene(int x, int y, int w, int h)
{
    int side = (w < h ? w : h) / 4, left = phone.x * w / 160 % w;
    return x >= left && x < left + side && y >= h / 3 && y < h / 3 + side ? 220 : 40;
}

static void send_frame(void)
{
    int w = phone.width, h = phone.height;
    uint8_t *frame = malloc(4 + (size_t)w * h);
    frame[0] = (uint8_t)(w >> 8), frame[1] = (uint8_t)w, frame[2] = (uint8_t)(h >> 8), frame[3] = (uint8_t)h;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            frame[4 + y * w + x] = scene(x, y, w, h);
    send_message(1, frame, 4 + (size_t)w * h);
    free(frame);
    if (phone.moving)
        phone.x = (phone.x + 8) % 160;
}

/* A 64x48 24-bit BMP of the scene. */
static void send_still(void)
{
    enum { W = 64, H = 48, SIZE = 54 + W * H * 3 };
    static uint8_t bmp[SIZE];
    uint32_t fields[] = { SIZE, 0, 54, 40, W, H };
    memset(bmp, 0, 54);
    bmp[0] = 'B', bmp[1] = 'M';
    memcpy(bmp + 2, fields, 24);
    bmp[26] = 1, bmp[28] = 24;
    for (int y = 0; y < H; y++)
        for (int x = 0; x < W; x++)
            memset(bmp + 54 + ((H - 1 - y) * W + x) * 3, scene(x, y, W, H), 3);
    send_message(4, bmp, SIZE);
}

static int value_at(const uint8_t *p) { return (int)((uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]); }

/* A command from the host. Under the lock. */
static void on_command(const uint8_t *m, int length)
{
    int value = length >= 6 ? value_at(m + 2) : 0;
    if (length < 2 || m[0] != 1)
        return;
    switch (m[1]) {
    case 0:
        phone.pings++;
        if (phone.pingRequested)
            phone.answered++, phone.pingRequested = 0;
        if (!phone.previewing) {
            phone.previewing = 1;
            send_value(8, MODEL);
        }
        break;
    case 1: phone.pong = value; break;
    case 2:
        if (length >= 10 && value > 0 && value_at(m + 6) > 0)
            phone.width = value, phone.height = value_at(m + 6);
        break;
    case 3: if (value > 0) phone.fps = value; break;
    case 4: phone.bitrate = value; break;
    case 5: phone.refocus++; break;
    case 6: phone.streaming = 1; break;
    case 7: phone.streaming = 0; break;
    case 8: phone.zoom = value; break;
    case 9: send_still(); break;
    }
}

static void *phone_main(void *arg)
{
    pthread_mutex_lock(&phone.lock);
    while (phone.open) {
        struct timespec t;
        clock_gettime(CLOCK_REALTIME, &t);
        t.tv_nsec += 1000000000L / phone.fps;
        if (t.tv_nsec >= 1000000000L)
            t.tv_sec++, t.tv_nsec -= 1000000000L;
        pthread_cond_timedwait(&phone.cond, &phone.lock, &t);
        if (phone.open && phone.streaming && phone.previewing && !phone.unplugged && phone.outLength < OUT_LIMIT)
            send_frame();
    }
    pthread_mutex_unlock(&phone.lock);
    return 0;
}

static int fail(uint32_t error)
{
    SetLastError(error);
    return 0;
}

/* Why the pipes can't be used now, or 0. Under the lock. */
static uint32_t pipe_error(void *iface)
{
    if (iface != &phone || !phone.open)
        return ERROR_INVALID_HANDLE;
    if (phone.unplugged)
        return ERROR_DEVICE_NOT_CONNECTED;
    return phone.identified ? 0 : ERROR_GEN_FAILURE;
}

int WinUsb_Initialize(Handle *device, void **iface)
{
    int found = 0;
    if (!device || device->type != HANDLE_FILE)
        return fail(ERROR_INVALID_HANDLE);
    for (int i = 0; device->path[i]; i++)
        found |= memcmp(device->path + i, (const uint16_t[]){ 'v', 'i', 'd', '_', '1', '8', 'd', '1' }, 16) == 0;
    if (!found)
        return fail(ERROR_GEN_FAILURE);
    pthread_mutex_lock(&phone.lock);
    if (phone.open) {
        pthread_mutex_unlock(&phone.lock);
        return fail(ERROR_BUSY);
    }
    phone.open = 1;
    phone.identified = phone.previewing = phone.streaming = phone.unplugged = phone.pingRequested = 0;
    phone.moving = 1, phone.slow = 0;
    phone.width = 160, phone.height = 120, phone.fps = 15;
    phone.outLength = 0, phone.inState = 0;
    memset(phone.ids, 0, sizeof phone.ids);
    pthread_create(&phone.thread, 0, phone_main, 0);
    pthread_mutex_unlock(&phone.lock);
    *iface = &phone;
    return 1;
}

int WinUsb_Free(void *iface)
{
    pthread_mutex_lock(&phone.lock);
    if (iface != &phone || !phone.open) {
        pthread_mutex_unlock(&phone.lock);
        return fail(ERROR_INVALID_HANDLE);
    }
    phone.open = 0;
    pthread_cond_broadcast(&phone.cond);
    pthread_mutex_unlock(&phone.lock);
    pthread_join(phone.thread, 0);
    return 1;
}

typedef struct {
    uint8_t requestType, request;
    uint16_t value, index, length;
} SetupPacket;

/* Android's accessory protocol: the app answers a manufacturer and model of its own. */
int WinUsb_ControlTransfer(void *iface, SetupPacket setup, uint8_t *buffer, uint32_t length, uint32_t *transferred, void *overlapped)
{
    pthread_mutex_lock(&phone.lock);
    if (iface != &phone || !phone.open) {
        pthread_mutex_unlock(&phone.lock);
        return fail(ERROR_INVALID_HANDLE);
    }
    if (setup.requestType != 0x40 || setup.request != 52 || length == 0 || buffer[length - 1] != 0) {
        pthread_mutex_unlock(&phone.lock);
        return fail(ERROR_INVALID_PARAMETER);
    }
    if (setup.index < 2)
        strncpy(phone.ids[setup.index], (const char *)buffer, 63);
    phone.identified = strcmp(phone.ids[0], "GalvoNor") == 0 && strcmp(phone.ids[1], "SUIExtension") == 0;
    pthread_mutex_unlock(&phone.lock);
    *transferred = length;
    return 1;
}

int WinUsb_QueryInterfaceSettings(void *iface, uint8_t alternate, uint8_t *descriptor)
{
    if (iface != &phone)
        return fail(ERROR_INVALID_HANDLE);
    memset(descriptor, 0, 9);
    descriptor[0] = 9, descriptor[1] = 4, descriptor[4] = 2, descriptor[5] = 0xFF;
    return 1;
}

int WinUsb_QueryPipe(void *iface, uint8_t alternate, uint8_t index, uint8_t *info)
{
    if (iface != &phone)
        return fail(ERROR_INVALID_HANDLE);
    if (index > 1)
        return fail(ERROR_NO_MORE_ITEMS);
    memset(info, 0, 12);
    info[0] = 2;                              /* bulk */
    info[4] = index == 0 ? 0x81 : 0x01;
    info[7] = 2;                              /* 512 bytes a packet */
    return 1;
}

int WinUsb_SetPipePolicy(void *iface, uint8_t pipe, uint32_t policy, uint32_t length, void *value)
{
    if (iface != &phone)
        return fail(ERROR_INVALID_HANDLE);
    if (policy == 3 && pipe == 0x81 && length == 4)
        memcpy(&phone.timeout, value, 4);
    return 1;
}

int WinUsb_ReadPipe(void *iface, uint8_t pipe, uint8_t *buffer, uint32_t length, uint32_t *read, void *overlapped)
{
    struct timespec t;
    uint32_t error;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += phone.timeout / 1000;
    t.tv_nsec += (long)(phone.timeout % 1000) * 1000000L;
    if (t.tv_nsec >= 1000000000L)
        t.tv_sec++, t.tv_nsec -= 1000000000L;
    pthread_mutex_lock(&phone.lock);
    while (!(error = pipe_error(iface)) && phone.outLength == 0)
        if (phone.timeout == 0)
            pthread_cond_wait(&phone.cond, &phone.lock);
        else if (pthread_cond_timedwait(&phone.cond, &phone.lock, &t) != 0 && phone.outLength == 0) {
            error = ERROR_SEM_TIMEOUT;
            break;
        }
    if (!error) {
        *read = length < phone.outLength ? length : (uint32_t)phone.outLength;
        memcpy(buffer, phone.out, *read);
        memmove(phone.out, phone.out + *read, phone.outLength - *read);
        phone.outLength -= *read;
    }
    pthread_mutex_unlock(&phone.lock);
    return error ? fail(error) : 1;
}

int WinUsb_WritePipe(void *iface, uint8_t pipe, const uint8_t *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    uint32_t error, delay = 0;
    pthread_mutex_lock(&phone.lock);
    if (!(error = pipe_error(iface))) {
        for (uint32_t i = 0; i < length; i++) {
            uint8_t value = buffer[i];
            if (phone.inState == 0)
                phone.inState = value == 0x10;
            else if (phone.inState == 1)
                phone.inState = value == 2 ? 2 : value == 0x10, phone.inLength = 0;
            else if (phone.inState == 2 && value == 0x10)
                phone.inState = 3;
            else if (phone.inState == 3 && value == 3) {
                phone.inState = 0;
                on_command(phone.in, phone.inLength);
            } else {
                phone.inState = 2;
                if (phone.inLength < (int)sizeof phone.in)
                    phone.in[phone.inLength++] = value;
            }
        }
        delay = (uint32_t)phone.slow;
        phone.writing += delay > 0;
    }
    pthread_mutex_unlock(&phone.lock);
    if (delay) {
        usleep(delay * 1000);
        pthread_mutex_lock(&phone.lock);
        phone.writing--;
        pthread_mutex_unlock(&phone.lock);
    }
    if (error)
        return fail(error);
    *written = length;
    return 1;
}

void PhoneStub_Act(const char *action, int value)
{
    pthread_mutex_lock(&phone.lock);
    if (!strcmp(action, "ping")) {
        phone.pingRequested = 1;
        send_message(0, 0, 0);
    } else if (!strcmp(action, "target"))
        send_value(7, value);
    else if (!strcmp(action, "encoder-full"))
        send_message(6, 0, 0);
    else if (!strcmp(action, "moving"))
        phone.moving = value;
    else if (!strcmp(action, "slow"))
        phone.slow = value;
    else if (!strcmp(action, "unplug")) {
        phone.unplugged = 1;
        pthread_cond_broadcast(&phone.cond);
    }
    pthread_mutex_unlock(&phone.lock);
}

int PhoneStub_Get(const char *what)
{
    static const char *names[] = { "open", "previewing", "streaming", "width", "height", "fps", "bitrate",
                                   "zoom", "refocus", "pong", "pings", "answered", "writing" };
    int *values[] = { &phone.open, &phone.previewing, &phone.streaming, &phone.width, &phone.height, &phone.fps,
                      &phone.bitrate, &phone.zoom, &phone.refocus, &phone.pong, &phone.pings, &phone.answered, &phone.writing };
    int result = -1;
    pthread_mutex_lock(&phone.lock);
    for (size_t i = 0; i < sizeof names / sizeof *names; i++)
        if (!strcmp(what, names[i]))
            result = *values[i];
    pthread_mutex_unlock(&phone.lock);
    return result;
}
