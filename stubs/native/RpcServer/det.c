/* Stand-in for RpcServer.dll's detector API (SetDet...Delegate exports): keeps the callbacks the
   detector feature registers and lets a local client call them:
     DetGetApiVersion                                   -> OK <rc> <major> <minor>
     DetGetSupportedDetectors                           -> OK <rc> <count> <guid>...
     DetInstantiateDetector <app> <detector>            -> OK <rc>   (also DetDeinstantiateDetector,
     DetRegisterForDetectorNotifications <app> <detector>    DetUnregisterForDetectorNotifications)
     DetGetNotificationDataAsync <app>                  -> OK <rc> <detector> <code> <size> <payload hex>
     DetCancelGetNotificationDataAsync <app>            -> OK <rc>
     DetSetParameter <detector> <module type> <id> <hex> -> OK <rc>
     DetGetParameter <detector> <module type> <id>      -> OK <rc> <size> <hex> */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DET_PAYLOAD_MAX 1024   /* DetectorConstants.MaxEnginePayloadSize */

typedef struct __attribute__((packed)) {
    uint32_t code, size;
    uint8_t payload[DET_PAYLOAD_MAX];
} engine_status;

typedef int32_t (*version_fn)(uint32_t *, uint32_t *);
typedef int32_t (*supported_fn)(uint32_t *, void **);
typedef int32_t (*app_detector_fn)(stub_guid, stub_guid);
typedef int32_t (*wait_fn)(stub_guid, stub_guid *, engine_status *);
typedef int32_t (*cancel_fn)(stub_guid);
typedef int32_t (*get_param_fn)(stub_guid, int32_t, uint32_t, uint32_t *, void **);
typedef int32_t (*set_param_fn)(stub_guid, int32_t, uint32_t, uint32_t, const void *);

static void *version_cb, *supported_cb, *register_cb, *unregister_cb, *wait_cb, *cancel_cb,
            *get_param_cb, *set_param_cb, *instantiate_cb, *deinstantiate_cb;

#define SETTER(name, slot) void name(void *cb) { __atomic_store_n(&slot, cb, __ATOMIC_SEQ_CST); }
SETTER(SetDetGetApiVersionDelegate, version_cb)
SETTER(SetDetGetSupportedDetectorsDelegate, supported_cb)
SETTER(SetDetRegisterForDetectorNotificationsDelegate, register_cb)
SETTER(SetDetUnregisterForDetectorNotificationsDelegate, unregister_cb)
SETTER(SetDetGetNotificationDataAsyncDelegate, wait_cb)
SETTER(SetDetCancelGetNotificationDataAsyncDelegate, cancel_cb)
SETTER(SetDetGetParameterDelegate, get_param_cb)
SETTER(SetDetSetParameterDelegate, set_param_cb)
SETTER(SetDetInstantiateDetectorDelegate, instantiate_cb)
SETTER(SetDetDeinstantiateDetectorDelegate, deinstantiate_cb)

#define LOAD(slot) __atomic_load_n(&slot, __ATOMIC_SEQ_CST)
#define NEED(n, usage) if (argc != (n) + 1) { snprintf(reply, cap, "ERR usage: %s %s", argv[0], usage); return; }

static int guid_arg(const char *s, stub_guid *g, char *reply, size_t cap)
{
    if (stub_parse_guid(s, g) == 0) return 1;
    snprintf(reply, cap, "ERR bad GUID %s", s);
    return 0;
}

static void version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    int32_t rc = ((version_fn)LOAD(version_cb))(&major, &minor);
    snprintf(reply, cap, "OK %d %u %u", rc, major, minor);
}

/* The callback hands back the array as memory the server frees (CoTaskMem: free). */
static void supported(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t count = 0;
    void *array = NULL;
    int32_t rc = ((supported_fn)LOAD(supported_cb))(&count, &array);
    size_t n = snprintf(reply, cap, "OK %d %u", rc, count);
    for (uint32_t i = 0; array && i < count && n + 40 < cap; i++) {
        char text[37];
        stub_format_guid((stub_guid *)array + i, text);
        n += snprintf(reply + n, cap - n, " %s", text);
    }
    free(array);
}

static void app_detector(void *slot, int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app, detector;
    NEED(2, "<app guid> <detector guid>");
    if (!guid_arg(argv[1], &app, reply, cap) || !guid_arg(argv[2], &detector, reply, cap)) return;
    snprintf(reply, cap, "OK %d", ((app_detector_fn)slot)(app, detector));
}
static void do_register(int c, char **v, char *r, size_t n) { app_detector(LOAD(register_cb), c, v, r, n); }
static void do_unregister(int c, char **v, char *r, size_t n) { app_detector(LOAD(unregister_cb), c, v, r, n); }
static void do_instantiate(int c, char **v, char *r, size_t n) { app_detector(LOAD(instantiate_cb), c, v, r, n); }
static void do_deinstantiate(int c, char **v, char *r, size_t n) { app_detector(LOAD(deinstantiate_cb), c, v, r, n); }

static void wait_data(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app, detector = {0};
    static __thread engine_status status;
    NEED(1, "<app guid>");
    if (!guid_arg(argv[1], &app, reply, cap)) return;
    memset(&status, 0, sizeof status);
    int32_t rc = ((wait_fn)LOAD(wait_cb))(app, &detector, &status);
    char text[37], hex[2 * DET_PAYLOAD_MAX + 1];
    stub_format_guid(&detector, text);
    stub_bytes_to_hex(status.payload, status.size < DET_PAYLOAD_MAX ? status.size : DET_PAYLOAD_MAX, hex, sizeof hex);
    snprintf(reply, cap, "OK %d %s %u %u %s", rc, text, status.code, status.size, hex);
}

static void cancel_wait(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid app;
    NEED(1, "<app guid>");
    if (!guid_arg(argv[1], &app, reply, cap)) return;
    snprintf(reply, cap, "OK %d", ((cancel_fn)LOAD(cancel_cb))(app));
}

static void set_param(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid detector;
    static __thread uint8_t value[4096];
    NEED(4, "<detector guid> <module type> <parameter id> <value hex>");
    if (!guid_arg(argv[1], &detector, reply, cap)) return;
    int n = stub_hex_to_bytes(argv[4], value, sizeof value);
    if (n < 0) { snprintf(reply, cap, "ERR bad value %s", argv[4]); return; }
    int32_t rc = ((set_param_fn)LOAD(set_param_cb))(detector, atoi(argv[2]), strtoul(argv[3], NULL, 0), n, value);
    snprintf(reply, cap, "OK %d", rc);
}

/* The callback hands back the value as memory the server frees (CoTaskMem: free). */
static void get_param(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid detector;
    uint32_t size = 0;
    void *value = NULL;
    NEED(3, "<detector guid> <module type> <parameter id>");
    if (!guid_arg(argv[1], &detector, reply, cap)) return;
    int32_t rc = ((get_param_fn)LOAD(get_param_cb))(detector, atoi(argv[2]), strtoul(argv[3], NULL, 0), &size, &value);
    char hex[2 * 4096 + 1] = "";
    if (value) stub_bytes_to_hex(value, size < 4096 ? size : 4096, hex, sizeof hex);
    free(value);
    snprintf(reply, cap, "OK %d %u %s", rc, size, hex);
}

RPC_CALL(DetGetApiVersion, version_cb, version)
RPC_CALL(DetGetSupportedDetectors, supported_cb, supported)
RPC_CALL(DetRegisterForDetectorNotifications, register_cb, do_register)
RPC_CALL(DetUnregisterForDetectorNotifications, unregister_cb, do_unregister)
RPC_CALL(DetGetNotificationDataAsync, wait_cb, wait_data)
RPC_CALL(DetCancelGetNotificationDataAsync, cancel_cb, cancel_wait)
RPC_CALL(DetGetParameter, get_param_cb, get_param)
RPC_CALL(DetSetParameter, set_param_cb, set_param)
RPC_CALL(DetInstantiateDetector, instantiate_cb, do_instantiate)
RPC_CALL(DetDeinstantiateDetector, deinstantiate_cb, do_deinstantiate)
