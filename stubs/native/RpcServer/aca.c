/* Stand-in for RpcServer.dll's ACA API (SetAcaProxy...Delegate exports): keeps the callbacks the
   ACA feature registers and lets a local client call them (<app> is any GUID):
     AcaProxyGetAcaApiVersion                          -> OK <major> <minor>
     AcaProxyAcaDetectorGetCaps [capacity]             -> OK <rc> <n> <module>/<sound>/<type>/<mnemonic>...
     AcaProxyAcaRegisterNotificationHandle <app>       -> OK <rc>
     AcaProxyAcaUnregisterNotificationHandle <app>     -> OK <rc>
     AcaProxyAcaStartSoundDetect <app> <module> <sound> [<frequency> <duration>] -> OK <rc> <request id>
     AcaProxyAcaStopSoundDetect <app> <request id>     -> OK
     AcaProxyAcaContextQuery <app> [capacity]          -> OK <rc> <sound> <user data hex>
     AcaProxyAcaSetIpParam <app> <module> <id> <hex>   -> OK <rc>
     AcaProxyAcaGetIpParam <app> <module> <id> [size]  -> OK <rc> <size> [<hex>]
   The sound list and the detection are written into a buffer of `capacity` bytes (default 4096)
   whose leading AcaHeader holds that capacity; rc 4294967295 says it is too small and is followed
   by the size needed. The client's notification event is made here, in the service process, on
   its first registration (the pid passed is this process's); the client waits for it with
     AcaWaitNotificationHandle <app> [ms]              -> OK signalled | OK timeout   (default 5000 ms) */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_APPS 16
#define DEFAULT_CAPACITY 4096

typedef struct { uint32_t frequency, duration; } aca_policy;
typedef struct { stub_guid module, sound; int32_t type; uint16_t mnemonic[32]; } sound_desc;   /* AcaSoundDesc, 100 bytes */

typedef void (*version_fn)(uint32_t *, uint32_t *);
typedef uint32_t (*buffer_fn)(void *);
typedef uint32_t (*register_fn)(uint32_t, stub_guid, void *);
typedef uint32_t (*app_fn)(stub_guid);
typedef uint32_t (*start_fn)(stub_guid, stub_guid, stub_guid, aca_policy, uint32_t *);
typedef void (*stop_fn)(stub_guid, uint32_t);
typedef uint32_t (*set_param_fn)(stub_guid, stub_guid, uint32_t, const uint8_t *, uint32_t);
typedef uint32_t (*get_param_fn)(stub_guid, stub_guid, uint32_t, void **, uint32_t *);
typedef uint32_t (*context_fn)(stub_guid, void *);

static void *caps_cb, *register_cb, *unregister_cb, *start_cb, *stop_cb, *set_param_cb, *get_param_cb,
            *context_cb, *version_cb;

#define SETTER(name, slot) int32_t name(void *cb) { __atomic_store_n(&slot, cb, __ATOMIC_SEQ_CST); return 0; }
SETTER(SetAcaProxyAcaDetectorGetCapsDelegate, caps_cb)
SETTER(SetAcaProxyAcaRegisterNotificationHandleDelegate, register_cb)
SETTER(SetAcaProxyAcaUnregisterNotificationHandleDelegate, unregister_cb)
SETTER(SetAcaProxyAcaStartSoundDetectDelegate, start_cb)
SETTER(SetAcaProxyAcaStopSoundDetectDelegate, stop_cb)
SETTER(SetAcaProxyAcaSetIpParamDelegate, set_param_cb)
SETTER(SetAcaProxyAcaGetIpParamDelegate, get_param_cb)
SETTER(SetAcaProxyAcaContextQueryDelegate, context_cb)
SETTER(SetAcaProxyGetAcaApiVersionDelegate, version_cb)

#define LOAD(slot) __atomic_load_n(&slot, __ATOMIC_SEQ_CST)
#define ARGS(min, max, usage) if (argc < (min) + 1 || argc > (max) + 1) { snprintf(reply, cap, "ERR usage: %s %s", argv[0], usage); return; }

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct { stub_guid app; void *event; } apps[MAX_APPS];
static int napps;

static int guids(int argc, char **argv, int n, stub_guid *g, char *reply, size_t cap)
{
    for (int i = 0; i < n; i++)
        if (stub_parse_guid(argv[i + 1], &g[i])) { snprintf(reply, cap, "ERR bad GUID %s", argv[i + 1]); return 0; }
    return 1;
}

/* The app's event; made on first use when create. */
static void *app_event(const stub_guid *app, int create)
{
    void *e = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < napps && !e; i++)
        if (!memcmp(&apps[i].app, app, sizeof(*app))) e = apps[i].event;
    if (!e && create && napps < MAX_APPS && (e = stub_mono_event_create()))
        apps[napps].app = *app, apps[napps++].event = e;
    pthread_mutex_unlock(&lock);
    return e;
}

/* A buffer of capacity bytes with the capacity in its header. */
static uint8_t *header_buffer(int argc, char **argv, int index, uint32_t *capacity)
{
    *capacity = argc > index ? (uint32_t)strtoul(argv[index], NULL, 0) : DEFAULT_CAPACITY;
    if (*capacity < 4) *capacity = 4;
    uint8_t *buf = calloc(1, *capacity);
    if (buf) memcpy(buf, capacity, 4);
    return buf;
}

static void version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    ((version_fn)LOAD(version_cb))(&major, &minor);
    snprintf(reply, cap, "OK %u %u", major, minor);
}

static void caps(int argc, char **argv, char *reply, size_t cap)
{
    static const char *types[] = { "event", "context", "sound" };
    uint32_t capacity, size, count;
    ARGS(0, 1, "[capacity]")
    uint8_t *buf = header_buffer(argc, argv, 1, &capacity);
    if (!buf) { snprintf(reply, cap, "ERR out of memory"); return; }
    uint32_t rc = ((buffer_fn)LOAD(caps_cb))(buf);
    memcpy(&size, buf, 4);
    memcpy(&count, buf + 4, 4);
    if (rc || size > capacity) {
        snprintf(reply, cap, rc == UINT32_MAX ? "OK %u %u" : "OK %u", rc, size);
        free(buf);
        return;
    }
    size_t n = snprintf(reply, cap, "OK %u %u", rc, count);
    for (uint32_t i = 0; i < count && 8 + (i + 1) * sizeof(sound_desc) <= size && n + 200 < cap; i++) {
        sound_desc d;
        char module[37], sound[37], name[64];
        memcpy(&d, buf + 8 + i * sizeof(d), sizeof(d));
        stub_format_guid(&d.module, module);
        stub_format_guid(&d.sound, sound);
        stub_utf16_to_utf8(d.mnemonic, name, sizeof name);
        n += snprintf(reply + n, cap - n, " %s/%s/%s/%s", module, sound,
                      d.type >= 0 && d.type < 3 ? types[d.type] : "?", name);
    }
    free(buf);
}

static void register_handle(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app;
    ARGS(1, 1, "<app>")
    if (!guids(argc, argv, 1, &app, reply, cap)) return;
    void *e = app_event(&app, 1);
    if (!e) { snprintf(reply, cap, "ERR no event"); return; }
    snprintf(reply, cap, "OK %u", ((register_fn)LOAD(register_cb))((uint32_t)getpid(), app, e));
}

static void wait_handle(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app;
    ARGS(1, 2, "<app> [ms]")
    if (!guids(argc, argv, 1, &app, reply, cap)) return;
    void *e = app_event(&app, 0);
    if (!e) { snprintf(reply, cap, "ERR %s never registered a handle", argv[1]); return; }
    int r = stub_mono_event_wait(e, argc > 2 ? atoi(argv[2]) : 5000);
    snprintf(reply, cap, r > 0 ? "OK signalled" : r == 0 ? "OK timeout" : "ERR wait failed");
}

static void unregister_handle(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app;
    ARGS(1, 1, "<app>")
    if (!guids(argc, argv, 1, &app, reply, cap)) return;
    snprintf(reply, cap, "OK %u", ((app_fn)LOAD(unregister_cb))(app));
}

static void start(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g[3];
    uint32_t request = 0;
    ARGS(3, 5, "<app> <module> <sound> [<frequency> <duration>]")
    if (!guids(argc, argv, 3, g, reply, cap)) return;
    aca_policy policy = { argc > 4 ? (uint32_t)strtoul(argv[4], NULL, 0) : 0, argc > 5 ? (uint32_t)strtoul(argv[5], NULL, 0) : 0 };
    uint32_t rc = ((start_fn)LOAD(start_cb))(g[0], g[1], g[2], policy, &request);
    snprintf(reply, cap, "OK %u %u", rc, request);
}

static void stop(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app;
    ARGS(2, 2, "<app> <request id>")
    if (!guids(argc, argv, 1, &app, reply, cap)) return;
    ((stop_fn)LOAD(stop_cb))(app, (uint32_t)strtoul(argv[2], NULL, 0));
    snprintf(reply, cap, "OK");
}

static void context(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app, sound;
    uint32_t capacity, size;
    char text[37];
    ARGS(1, 2, "<app> [capacity]")
    if (!guids(argc, argv, 1, &app, reply, cap)) return;
    uint8_t *buf = header_buffer(argc, argv, 2, &capacity);
    if (!buf) { snprintf(reply, cap, "ERR out of memory"); return; }
    uint32_t rc = ((context_fn)LOAD(context_cb))(app, buf);
    memcpy(&size, buf, 4);
    if (rc || size < 20 || size > capacity)
        snprintf(reply, cap, rc == UINT32_MAX ? "OK %u %u" : "OK %u", rc, size);
    else {
        memcpy(&sound, buf + 4, sizeof(sound));
        stub_format_guid(&sound, text);
        size_t n = snprintf(reply, cap, "OK %u %s ", rc, text);
        stub_bytes_to_hex(buf + 20, size - 20, reply + n, cap - n);
    }
    free(buf);
}

static void set_param(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g[2];
    uint8_t value[1024];
    ARGS(4, 4, "<app> <module> <id> <hex>")
    if (!guids(argc, argv, 2, g, reply, cap)) return;
    int n = stub_hex_to_bytes(argv[4], value, sizeof value);
    if (n < 0) { snprintf(reply, cap, "ERR bad hex %s", argv[4]); return; }
    snprintf(reply, cap, "OK %u", ((set_param_fn)LOAD(set_param_cb))(g[0], g[1], (uint32_t)strtoul(argv[3], NULL, 0), value, (uint32_t)n));
}

/* A value the callback hands back is memory the server frees (CoTaskMem: free). */
static void get_param(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g[2];
    void *value = NULL;
    ARGS(3, 4, "<app> <module> <id> [size]")
    if (!guids(argc, argv, 2, g, reply, cap)) return;
    uint32_t size = argc > 4 ? (uint32_t)strtoul(argv[4], NULL, 0) : 0;
    uint32_t rc = ((get_param_fn)LOAD(get_param_cb))(g[0], g[1], (uint32_t)strtoul(argv[3], NULL, 0), &value, &size);
    size_t n = snprintf(reply, cap, "OK %u %u", rc, size);
    if (value) {
        reply[n++] = ' ';
        stub_bytes_to_hex(value, size, reply + n, cap - n);
        free(value);
    }
}

RPC_CALL(AcaProxyGetAcaApiVersion, version_cb, version)
RPC_CALL(AcaProxyAcaDetectorGetCaps, caps_cb, caps)
RPC_CALL(AcaProxyAcaRegisterNotificationHandle, register_cb, register_handle)
__attribute__((constructor)) static void rpc_reg_wait(void) { rpc_register("AcaWaitNotificationHandle", NULL, wait_handle); }
RPC_CALL(AcaProxyAcaUnregisterNotificationHandle, unregister_cb, unregister_handle)
RPC_CALL(AcaProxyAcaStartSoundDetect, start_cb, start)
RPC_CALL(AcaProxyAcaStopSoundDetect, stop_cb, stop)
RPC_CALL(AcaProxyAcaContextQuery, context_cb, context)
RPC_CALL(AcaProxyAcaSetIpParam, set_param_cb, set_param)
RPC_CALL(AcaProxyAcaGetIpParam, get_param_cb, get_param)
