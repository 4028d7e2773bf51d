/* Stand-in for the Windows system calls that the library makes: kernel32.dll's critical sections,
 * events, threads, device files, Sleep and last error, and the C runtime's operator new and
 * delete (msvcr100.dll; its memmove is the C library's). A HANDLE points to a Handle. */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "win32.h"

#define INFINITE 0xFFFFFFFFu
#define WAIT_TIMEOUT 0x102u

static __thread uint32_t lastError;

void SetLastError(uint32_t error) { lastError = error; }
uint32_t GetLastError(void) { return lastError; }

void *new(uint32_t size) { return malloc(size ? size : 1); }
void delete(void *p) { free(p); }

void Sleep(uint32_t ms)
{
    struct timespec t = { ms / 1000, (long)(ms % 1000) * 1000000L };
    while (nanosleep(&t, &t) == -1 && errno == EINTR)
        ;
}

/* A CRITICAL_SECTION holds a pointer to a recursive mutex. */
static pthread_mutex_t *section_mutex(void *section)
{
    pthread_mutex_t *m;
    memcpy(&m, section, sizeof m);
    return m;
}

void InitializeCriticalSection(void *section)
{
    pthread_mutexattr_t attr;
    pthread_mutex_t *m = malloc(sizeof *m);
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(m, &attr);
    memcpy(section, &m, sizeof m);
}

void EnterCriticalSection(void *section) { pthread_mutex_lock(section_mutex(section)); }
void LeaveCriticalSection(void *section) { pthread_mutex_unlock(section_mutex(section)); }

void DeleteCriticalSection(void *section)
{
    pthread_mutex_t *m = section_mutex(section);
    pthread_mutex_destroy(m);
    free(m);
}

static Handle *new_handle(int type)
{
    Handle *h = calloc(1, sizeof *h);
    h->type = type;
    pthread_mutex_init(&h->lock, 0);
    pthread_cond_init(&h->cond, 0);
    return h;
}

static void free_handle(Handle *h)
{
    pthread_mutex_destroy(&h->lock);
    pthread_cond_destroy(&h->cond);
    free(h);
}

void *CreateEventW(void *attributes, int manualReset, int initialState, const uint16_t *name)
{
    Handle *h = new_handle(HANDLE_EVENT);
    h->manualReset = manualReset;
    h->signaled = initialState;
    return h;
}

int SetEvent(Handle *h)
{
    if (!h || h->type != HANDLE_EVENT) {
        SetLastError(ERROR_INVALID_HANDLE);
        return 0;
    }
    pthread_mutex_lock(&h->lock);
    h->signaled = 1;
    pthread_cond_broadcast(&h->cond);
    pthread_mutex_unlock(&h->lock);
    return 1;
}

/* An event is signaled when set (an auto-reset one wakes one waiter), a thread when it ended. */
uint32_t WaitForSingleObject(Handle *h, uint32_t ms)
{
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += ms / 1000;
    deadline.tv_nsec += (long)(ms % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&h->lock);
    while (!h->signaled) {
        if (ms == INFINITE)
            pthread_cond_wait(&h->cond, &h->lock);
        else if (pthread_cond_timedwait(&h->cond, &h->lock, &deadline) == ETIMEDOUT && !h->signaled) {
            pthread_mutex_unlock(&h->lock);
            return WAIT_TIMEOUT;
        }
    }
    if (h->type == HANDLE_EVENT && !h->manualReset)
        h->signaled = 0;
    pthread_mutex_unlock(&h->lock);
    return 0;
}

static void *thread_main(void *arg)
{
    Handle *h = arg;
    int closed;
    h->proc(h->param);
    pthread_mutex_lock(&h->lock);
    h->signaled = 1;
    pthread_cond_broadcast(&h->cond);
    closed = h->closed;
    pthread_mutex_unlock(&h->lock);
    if (closed)
        free_handle(h);
    return 0;
}

void *CreateThread(void *attributes, uint32_t stackSize, uint32_t (*proc)(void *), void *param, uint32_t flags, uint32_t *id)
{
    pthread_t thread;
    Handle *h = new_handle(HANDLE_THREAD);
    h->proc = proc;
    h->param = param;
    if (pthread_create(&thread, 0, thread_main, h) != 0) {
        free_handle(h);
        SetLastError(ERROR_GEN_FAILURE);
        return 0;
    }
    pthread_detach(thread);
    if (id)
        *id = (uint32_t)(uintptr_t)h;
    return h;
}

/* A thread that still runs frees its handle when it ends. */
int CloseHandle(Handle *h)
{
    if (!h) {
        SetLastError(ERROR_INVALID_HANDLE);
        return 0;
    }
    pthread_mutex_lock(&h->lock);
    if (h->type == HANDLE_THREAD && !h->signaled) {
        h->closed = 1;
        pthread_mutex_unlock(&h->lock);
        return 1;
    }
    pthread_mutex_unlock(&h->lock);
    free_handle(h);
    return 1;
}

/* Opens a device by its interface path (\\?\usb#...); WinUSB takes the handle. */
void *CreateFileW(const uint16_t *path, uint32_t access, uint32_t share, void *attributes,
                  uint32_t disposition, uint32_t flags, void *templateFile)
{
    static const char prefix[] = "\\\\?\\usb#";
    Handle *h;
    size_t i;
    for (i = 0; i < sizeof prefix - 1; i++)
        if (path[i] != (uint16_t)prefix[i]) {
            SetLastError(ERROR_FILE_NOT_FOUND);
            return (void *)(intptr_t)-1;
        }
    h = new_handle(HANDLE_FILE);
    for (i = 0; path[i] && i < 259; i++)
        h->path[i] = path[i];
    return h;
}
