/* Stand-in for Canon's PowerShot SDK (PRSDK.dll) and the camera behind it.
 * It lists one connected PowerShot, creates, connects and disconnects its camera object and
 * keeps the event callback that the library sets. A camera is a device these machines lack:
 * PRStub_SetStartError makes PR_StartSDK refuse with a code, PRStub_SetConnectError does the same
 * for PR_ConnectCamera (a busy camera), and PRStub_ShutdownCamera
 * reports that the camera shut down, as the real camera does when it is switched off. */
#include <stdint.h>
#include <string.h>

typedef uint32_t (*EventCallBack)(uint32_t camera, uint32_t context, void *eventData);

#define ERROR_INVALID_HANDLE 0x00000021u   /* not the one camera handle */
#define ERROR_SDK_NOT_STARTED 0x00000002u
#define CAMERA_HANDLE 1u
#define DEVICE_INFO_SIZE 1108u             /* one device entry: names, generation, ids, port */

static int started, created, connected;
static uint32_t startError, connectError;
static EventCallBack callback;
static uint32_t callbackContext;

void PRStub_SetStartError(uint32_t code) { startError = code; }
void PRStub_SetConnectError(uint32_t code) { connectError = code; }

uint32_t PR_StartSDK(void)
{
    if (startError)
        return startError;
    started = 1;
    return 0;
}

uint32_t PR_FinishSDK(void)
{
    started = created = connected = 0;
    callback = 0;
    return 0;
}

uint32_t PR_GetDeviceList(uint32_t *bufferSize, uint8_t *list)
{
    if (!started)
        return ERROR_SDK_NOT_STARTED;
    if (*bufferSize < 4 + DEVICE_INFO_SIZE)
        return 0x0000007Au;                /* the buffer is too small */
    memset(list, 0, 4 + DEVICE_INFO_SIZE);
    *(uint32_t *)list = 1;
    *bufferSize = 4 + DEVICE_INFO_SIZE;
    return 0;
}

uint32_t PR_CreateCameraObject(const uint8_t *deviceInfo, uint32_t *cameraHandle)
{
    if (!started)
        return ERROR_SDK_NOT_STARTED;
    created = 1;
    *cameraHandle = CAMERA_HANDLE;
    return 0;
}

uint32_t PR_DestroyCameraObject(uint32_t camera)
{
    if (camera != CAMERA_HANDLE || !created)
        return ERROR_INVALID_HANDLE;
    created = 0;
    return 0;
}

uint32_t PR_ConnectCamera(uint32_t camera)
{
    if (camera != CAMERA_HANDLE || !created)
        return ERROR_INVALID_HANDLE;
    if (connectError)
        return connectError;
    connected = 1;
    return 0;
}

uint32_t PR_DisconnectCamera(uint32_t camera)
{
    if (camera != CAMERA_HANDLE || !connected)
        return ERROR_INVALID_HANDLE;
    connected = 0;
    return 0;
}

uint32_t PR_SetEventCallBack(uint32_t camera, uint32_t context, EventCallBack cb)
{
    if (camera != CAMERA_HANDLE || !connected)
        return ERROR_INVALID_HANDLE;
    callback = cb;
    callbackContext = context;
    return 0;
}

uint32_t PR_ClearEventCallBack(uint32_t camera)
{
    if (camera != CAMERA_HANDLE)
        return ERROR_INVALID_HANDLE;
    callback = 0;
    return 0;
}

/* The camera shut down: it sends the SDK's shutdown event (a PTP event container, code 0xD001)
 * and is gone. */
void PRStub_ShutdownCamera(void)
{
    uint8_t event[12] = { 12, 0, 0, 0, 4, 0, 0x01, 0xD0 };
    EventCallBack cb = callback;
    connected = 0;
    callback = 0;
    if (cb)
        cb(CAMERA_HANDLE, callbackContext, event);
}
