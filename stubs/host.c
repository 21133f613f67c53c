/* Host stand-in: a plain stand-in for the video-surveillance host that loads the driver (the
 * host's base classes, notifications and event loop), not the host itself. Every notification
 * is recorded as one line that the host example prints and the tests read, through
 * StandIn_TakeRecords. A device base (camera, sensor) keeps its id at +404 and its hardware
 * at +408. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "stubs.h"

static pthread_mutex_t records_lock = PTHREAD_MUTEX_INITIALIZER;
static char *records;
static size_t records_length;

void record(const char *format, ...)
{
    char line[1024];
    va_list arguments;
    va_start(arguments, format);
    vsnprintf(line, sizeof line - 1, format, arguments);
    va_end(arguments);
    strcat(line, "\n");
    if (getenv("STANDIN_TRACE"))
        fputs(line, stderr);
    pthread_mutex_lock(&records_lock);
    records = realloc(records, records_length + strlen(line) + 1);
    strcpy(records + records_length, line);
    records_length += strlen(line);
    pthread_mutex_unlock(&records_lock);
}

/* Copies the record so far into buffer (at most size - 1 bytes) and empties it. */
int StandIn_TakeRecords(char *buffer, int size)
{
    pthread_mutex_lock(&records_lock);
    int length = records_length < (size_t)size ? (int)records_length : size - 1;
    memcpy(buffer, records ? records : "", length);
    buffer[length] = 0;
    records_length = 0;
    pthread_mutex_unlock(&records_lock);
    return length;
}

extern void *mono_get_corlib(void);
extern void *mono_exception_from_name_msg(void *image, const char *name_space, const char *name, const char *message);
extern void mono_raise_exception(void *exception);

void raise_managed(const char *name_space, const char *name, const char *message)
{
    mono_raise_exception(mono_exception_from_name_msg(mono_get_corlib(), name_space, name, message));
}

#define DEVICE_ID(device) (*(unsigned *)((char *)(device) + 404))
#define DEVICE_HARDWARE(device) (*(void **)((char *)(device) + 408))

void *CreateHardwareHandle(void *hardware) { record("CreateHardwareHandle"); return hardware; }
void DestroyHardwareHandle(void *hardware) { record("DestroyHardwareHandle"); }

void InitializeDebugEntity(void *stream, void *entity, unsigned level, void *object, const char *file)
{
    memset(entity, 0, 28);
    *(unsigned *)entity = level;
    *(void **)((char *)entity + 4) = object;
    *(int *)((char *)entity + 8) = 1;
}
void TerminateDebugEntity(void *entity)
{
    *(int *)((char *)entity + 8) = 0;
    record("TerminateDebugEntity");
}

static void *initialize_device(const char *kind, void *device, void *hardware, unsigned id)
{
    DEVICE_ID(device) = id;
    DEVICE_HARDWARE(device) = hardware;
    record("Initialize%s device=%u", kind, id);
    return device;
}
void *InitializeCamera(void *camera, void *hardware, int boot_state, unsigned id, const char *name, void *parent_debug)
{
    return initialize_device("Camera", camera, hardware, id);
}
void *InitializeSensor(void *sensor, void *hardware, int boot_state, unsigned id, const char *name, void *parent_debug)
{
    return initialize_device("Sensor", sensor, hardware, id);
}
void ShutdownCamera(void *camera) { record("ShutdownCamera device=%u", DEVICE_ID(camera)); }

void NotifyCameraStarted(void *camera, int result, unsigned context, void *more_info)
{
    record("NotifyCameraStarted device=%u result=%d context=%u", DEVICE_ID(camera), result, context);
}
void NotifyCameraStopped(void *camera, int result, unsigned context)
{
    record("NotifyCameraStopped device=%u result=%d context=%u", DEVICE_ID(camera), result, context);
}
void NotifyCameraFailed(void *camera, int result, unsigned context)
{
    record("NotifyCameraFailed device=%u result=%d context=%u", DEVICE_ID(camera), result, context);
}
void NotifyResult(void *hardware, int result, unsigned context) { record("NotifyResult result=%d context=%u", result, context); }

void NotifyRawData(void *hardware, const unsigned char *data, unsigned size)
{
    char text[600] = "";
    for (unsigned i = 0; i < size && i < 256; i++)
        sprintf(text + 2 * i, "%02x", data[i]);
    record("NotifyRawData size=%u data=%s", size, text);
}

void NotifySensorStatus(void *sensor, int status, void *time, unsigned context)
{
    record("NotifySensorStatus device=%u status=%d context=%u", DEVICE_ID(sensor), status, context);
}

/* s_QS_Time: seconds since 1970 (64 bits), then milliseconds. */
int GetLocalQS_Time(void *time_out)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    int64_t seconds = now.tv_sec;
    memcpy(time_out, &seconds, 8);
    *(unsigned *)((char *)time_out + 8) = now.tv_nsec / 1000000;
    return 0;
}

uint64_t QSR_GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint64_t)now.tv_sec * 1000u + now.tv_nsec / 1000000;
}

/* Events are host messages: +0 the kind, +4 the device, +40 the result. */
void *CreateDeviceActivityEvent(void *event, void *source, void *time, unsigned id)
{
    memset(event, 0, 44);
    *(int *)event = 1;
    *(unsigned *)((char *)event + 4) = id;
    return event;
}

int PostHardwareMessage(void *hardware, void *message)
{
    if (*(int *)message == 1)
        record("PostHardwareMessage event=DeviceActivity device=%u", *(unsigned *)((char *)message + 4));
    free(message);
    return 0;
}

/* The event loop: every 10 ms, each registered handler whose event is signalled is called
 * through the first slot of its vtable, with the event. It runs while a handler is registered. */
typedef void (*handler_slot)(void *handler, void *event);
typedef struct { void *handler, *event; } registration;
static registration registrations[16];
static int registered, loop_running;
static pthread_mutex_t loop_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
extern unsigned STDCALL WaitForSingleObject(void *, unsigned);

static void *event_loop(void *unused)
{
    pthread_mutex_lock(&loop_lock);
    while (registered > 0) {
        for (int i = 0; i < 16; i++)
            if (registrations[i].handler && WaitForSingleObject(registrations[i].event, 0) == 0)
                (**(handler_slot **)registrations[i].handler)(registrations[i].handler, registrations[i].event);
        pthread_mutex_unlock(&loop_lock);
        usleep(10000);
        pthread_mutex_lock(&loop_lock);
    }
    loop_running = 0;
    pthread_mutex_unlock(&loop_lock);
    return NULL;
}

int RegisterEventHandler(void *hardware, void *handler, void *event, int priority)
{
    pthread_mutex_lock(&loop_lock);
    int i = 0;
    while (i < 16 && registrations[i].handler)
        i++;
    if (i < 16) {
        registrations[i] = (registration){ handler, event };
        registered++;
        if (!loop_running) {
            pthread_t thread;
            loop_running = pthread_create(&thread, NULL, event_loop, NULL) == 0;
            pthread_detach(thread);
        }
    }
    pthread_mutex_unlock(&loop_lock);
    record("RegisterEventHandler");
    return i < 16 ? 0 : 4;
}

int UnregisterEventHandler(void *hardware, void *handler, void *event)
{
    pthread_mutex_lock(&loop_lock);
    for (int i = 0; i < 16; i++)
        if (registrations[i].handler == handler && registrations[i].event == event) {
            registrations[i] = (registration){ NULL, NULL };
            registered--;
        }
    pthread_mutex_unlock(&loop_lock);
    record("UnregisterEventHandler");
    return 0;
}
