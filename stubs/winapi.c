/*
 * Stand-in for Windows' hid.dll, setupapi.dll and kernel32.dll (CreateFile, CloseHandle), built
 * as libhid.so, libsetupapi.so and libkernel32.so. It lists one HID interface, the board stand-in
 * whose pty SELVOFEN_BOARD names, while that pty exists. CreateFile relays the board's pty
 * through a pty pair of its own, whose slave it opens through Mono's own System.IO.File.Open so
 * that Mono's FileStream accepts the handle. As on Windows, each open handle gets every report,
 * and CloseHandle ends a read still pending on its handle in an error, so it takes no later one.
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

typedef struct { uint32_t cbSize; unsigned char guid[16]; uint32_t flags; void *reserved; } InterfaceData;

void HidD_GetHidGuid(unsigned char *guid) { memset(guid, 0, 16); }

/* The device info set is a snapshot of the device path taken when it is made. */
void *SetupDiGetClassDevs(void *guid, const char *enumerator, void *parent, uint32_t flags)
{
    char *path = calloc(1, 300);
    const char *board = getenv("SELVOFEN_BOARD");
    if (board && *board && access(board, F_OK) == 0)
        snprintf(path, 300, "\\\\?\\hid#vid_23ff&pid_1601#%s", board);
    return path;
}

int SetupDiEnumDeviceInterfaces(char *set, uint32_t info, void *guid, uint32_t index, InterfaceData *data)
{
    if (index != 0 || !*set) return 0;
    data->flags = 1;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(char *set, InterfaceData *data, char *detail, uint32_t size, uint32_t *required, void *info)
{
    *required = 4 + strlen(set) + 1;
    if (!detail || size < *required) return 0;
    strcpy(detail + 4, set);
    return 1;
}

int SetupDiDestroyDeviceInfoList(char *set) { free(set); return 1; }

int HidD_GetPreparsedData(void *file, void **data) { *data = (void *)1; return 1; }
int HidD_FreePreparsedData(void **data) { return 1; }

#define HIDP_STATUS_SUCCESS 0x00110000
/* HIDP_CAPS: 65-byte input and output reports, one input value. */
int HidP_GetCaps(void *data, unsigned char *caps)
{
    memset(caps, 0, 64);
    *(uint16_t *)(caps + 4) = 65;
    *(uint16_t *)(caps + 6) = 65;
    *(uint16_t *)(caps + 48) = 1;
    return HIDP_STATUS_SUCCESS;
}
/* HIDP_VALUE_CAPS: report ID 0x00 at byte 2. */
int HidP_GetValueCaps(int type, unsigned char *caps, int16_t *length, void *data)
{
    memset(caps, 0, 72);
    *length = 1;
    return HIDP_STATUS_SUCCESS;
}

/* Mono's embedding API, resolved in the mono process that loads this library. */
typedef void MonoObject;
void *mono_get_corlib(void);
void *mono_class_from_name(void *image, const char *space, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int params);
MonoObject *mono_runtime_invoke(void *method, void *obj, void **params, MonoObject **exc);
void *mono_string_new(void *domain, const char *text);
void *mono_domain_get(void);
uint32_t mono_gchandle_new(MonoObject *obj, int pinned);
MonoObject *mono_gchandle_get_target(uint32_t handle);
void mono_gchandle_free(uint32_t handle);
void *mono_object_unbox(MonoObject *obj);

/* A handle is live while its relay runs; its slot is free again once CloseHandle is done. */
static struct Opened { intptr_t handle; uint32_t gchandle; int live, board, master, slave, stop[2]; char path[256]; pthread_t relay; } opened[16];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Hands what the board sends to every live handle on it, as Windows gives each HID handle every
   input report, and what this handle writes to the board, until the board goes or CloseHandle
   stops it; then closes the pair's master, which fails a read pending on the pair's slave. */
static void *relay(void *arg)
{
    struct Opened *o = arg;
    struct pollfd fds[] = { { o->board, POLLIN }, { o->master, POLLIN }, { o->stop[0], POLLIN } };
    char buf[4096];
    int n;
    while (poll(fds, 3, -1) >= 0 && !fds[2].revents) {
        if (fds[0].revents) {
            pthread_mutex_lock(&lock);
            n = read(o->board, buf, sizeof buf);
            for (int i = 0; i < 16 && n > 0; i++)
                if (opened[i].live && !strcmp(opened[i].path, o->path) && write(opened[i].master, buf, n) < 0) {} /* a full pair drops it */
            pthread_mutex_unlock(&lock);
            if (n == 0 || (n < 0 && errno != EAGAIN)) break;
        }
        if (fds[1].revents && (n = read(o->master, buf, sizeof buf)) > 0 && write(o->board, buf, n) < 0 && errno != EAGAIN) break;
    }
    pthread_mutex_lock(&lock);
    o->live = 0;
    pthread_mutex_unlock(&lock);
    close(o->master);
    close(o->board);
    return NULL;
}

static void *corlib_method(const char *space, const char *klass, const char *name, int params)
{
    return mono_class_get_method_from_name(mono_class_from_name(mono_get_corlib(), space, klass), name, params);
}

/* The pty is the part of the device path after its last '#'. */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t flags, void *template)
{
    const char *path = strrchr(name, '#') ? strrchr(name, '#') + 1 : name;
    struct Opened *o = NULL;
    intptr_t handle = -1;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 16 && !o; i++)
        if (!opened[i].gchandle) o = &opened[i];
    if (!o || (o->board = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK)) < 0) goto done;
    o->master = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
    o->slave = -1;
    struct termios t;
    if (o->master >= 0 && !grantpt(o->master) && !unlockpt(o->master) && (o->slave = open(ptsname(o->master), O_RDWR | O_NOCTTY)) >= 0) {
        tcgetattr(o->slave, &t);
        cfmakeraw(&t);
        tcsetattr(o->slave, TCSANOW, &t);
        int mode = 3, rights = 3, sharing = 3; /* FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite */
        void *args[] = { mono_string_new(mono_domain_get(), ptsname(o->master)), &mode, &rights, &sharing };
        MonoObject *exc = NULL;
        MonoObject *stream = mono_runtime_invoke(corlib_method("System.IO", "File", "Open", 4), NULL, args, &exc);
        if (!exc && stream && !pipe(o->stop)) {
            handle = o->handle = *(intptr_t *)mono_object_unbox(mono_runtime_invoke(corlib_method("System.IO", "FileStream", "get_Handle", 0), stream, NULL, NULL));
            o->gchandle = mono_gchandle_new(stream, 0);
            o->live = 1;
            snprintf(o->path, sizeof o->path, "%s", path);
            pthread_create(&o->relay, NULL, relay, o);
            goto done;
        }
    }
    close(o->board);
    if (o->master >= 0) close(o->master);
    if (o->slave >= 0) close(o->slave);
done:
    pthread_mutex_unlock(&lock);
    return handle;
}

int CloseHandle(intptr_t handle)
{
    for (int i = 0; i < 16; i++)
        if (opened[i].gchandle && opened[i].handle == handle) {
            if (write(opened[i].stop[1], "", 1) < 0) {}
            pthread_join(opened[i].relay, NULL);
            close(opened[i].stop[0]);
            close(opened[i].stop[1]);
            close(opened[i].slave);
            mono_runtime_invoke(corlib_method("System.IO", "Stream", "Dispose", 0), mono_gchandle_get_target(opened[i].gchandle), NULL, NULL);
            mono_gchandle_free(opened[i].gchandle);
            opened[i].gchandle = 0;
            return 1;
        }
    return 0;
}
