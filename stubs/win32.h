/* Shared by the Windows stand-ins: what a HANDLE points to, and the thread's last error. */
#ifndef STUBS_WIN32_H
#define STUBS_WIN32_H
#include <pthread.h>
#include <stdint.h>

#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_INVALID_HANDLE 6u
#define ERROR_GEN_FAILURE 31u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_SEM_TIMEOUT 121u
#define ERROR_BUSY 170u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_DEVICE_NOT_CONNECTED 1167u

enum { HANDLE_EVENT = 1, HANDLE_THREAD, HANDLE_FILE };

typedef struct Handle {
    int type;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int signaled, manualReset, closed;
    uint32_t (*proc)(void *);
    void *param;
    uint16_t path[260];
} Handle;

void SetLastError(uint32_t error);

#endif
