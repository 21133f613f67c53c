/* Replacements for the Win32 (kernel32.dll) and C runtime (msvcr100.dll) functions that the
 * driver calls, for Linux under 32-bit Mono, bound by the dllmap in Program.dll.config.
 * Events are pthread mutex/condition pairs; a C++ exception becomes a managed SEHException,
 * as it does when it crosses into managed code; the unload handler is kept here and handed to
 * the host by StandIn_TakeUnloadHandler, since Mono cannot marshal the handler's object arguments
 * for a call from native code. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "stubs.h"

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t changed;
    int manual_reset, signalled;
} event_t;

void *STDCALL CreateEventA(void *attributes, int manual_reset, int initial_state, const char *name)
{
    event_t *event = calloc(1, sizeof *event);
    pthread_mutex_init(&event->lock, NULL);
    pthread_cond_init(&event->changed, NULL);
    event->manual_reset = manual_reset;
    event->signalled = initial_state;
    return event;
}

int STDCALL SetEvent(void *handle)
{
    event_t *event = handle;
    pthread_mutex_lock(&event->lock);
    event->signalled = 1;
    pthread_cond_broadcast(&event->changed);
    pthread_mutex_unlock(&event->lock);
    return 1;
}

int STDCALL ResetEvent(void *handle)
{
    event_t *event = handle;
    pthread_mutex_lock(&event->lock);
    event->signalled = 0;
    pthread_mutex_unlock(&event->lock);
    return 1;
}

/* 0 (WAIT_OBJECT_0) when the event was signalled in time, 0x102 (WAIT_TIMEOUT) otherwise;
 * 0xFFFFFFFF waits for ever. An auto-reset event is reset by the wait that it ends. */
unsigned STDCALL WaitForSingleObject(void *handle, unsigned milliseconds)
{
    event_t *event = handle;
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&event->lock);
    int timed_out = 0;
    while (!event->signalled && !timed_out) {
        if (milliseconds == 0xFFFFFFFFu)
            pthread_cond_wait(&event->changed, &event->lock);
        else
            timed_out = pthread_cond_timedwait(&event->changed, &event->lock, &deadline) == ETIMEDOUT;
    }
    int signalled = event->signalled;
    if (signalled && !event->manual_reset)
        event->signalled = 0;
    pthread_mutex_unlock(&event->lock);
    return signalled ? 0 : 0x102;
}

int STDCALL CloseHandle(void *handle)
{
    event_t *event = handle;
    pthread_cond_destroy(&event->changed);
    pthread_mutex_destroy(&event->lock);
    free(event);
    return 1;
}

void STDCALL Sleep(unsigned milliseconds) { usleep(milliseconds * 1000u); }

void *AllocateMemory(unsigned size) { return malloc(size ? size : 1); }
void delete(void *p) { free(p); }
void *CopyMemory(void *dst, const void *src, unsigned size) { return memmove(dst, src, size); }

/* strcpy_s: a source that does not fit (or none) leaves an empty string and gives ERANGE/EINVAL. */
int strcpy_s(char *dst, unsigned size, const char *src)
{
    if (dst == NULL || size == 0)
        return EINVAL;
    if (src == NULL) {
        dst[0] = 0;
        return EINVAL;
    }
    if (strlen(src) >= size) {
        dst[0] = 0;
        return ERANGE;
    }
    strcpy(dst, src);
    return 0;
}

static uintptr_t pointer_cookie;
static void init_cookie(void)
{
    if (!pointer_cookie)
        pointer_cookie = ((uintptr_t)getpid() * 2654435761u) | 1u;
}
void *_encode_pointer(void *p) { init_cookie(); return (void *)((uintptr_t)p ^ pointer_cookie); }
void *_decode_pointer(void *p) { init_cookie(); return (void *)((uintptr_t)p ^ pointer_cookie); }

void _invalid_parameter_noinfo(void) { raise_managed("System", "ArgumentException", "Invalid parameter passed to a C runtime function."); }

void STDCALL _CxxThrowException(void *object, void *throw_info)
{
    raise_managed("System.Runtime.InteropServices", "SEHException", "External component has thrown an exception.");
}

void _cexit(void) { fflush(NULL); }

void LogMessage(const char *message) { record("LogMessage %s", message); }
void LogFailure(const char *message, void *exception) { record("LogFailure %s", message); }
void ChainException(void *inner, void *super) { record("ChainException"); }

static void (*unload_handler)(void *source, void *arguments);
void RegisterUnloadHandler(void (*handler)(void *, void *)) { unload_handler = handler; }

/* The handler that the runtime was given, for the host to run when it unloads the driver
 * (Mono cannot marshal the handler's object arguments for a call from here); given once. */
void *StandIn_TakeUnloadHandler(void)
{
    void *handler = (void *)unload_handler;
    unload_handler = NULL;
    return handler;
}
