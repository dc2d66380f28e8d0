/* Stand-in for RpcServer.dll's noise level detection (NLD) interface: the Set...Delegate exports
   keep the service's callbacks, and the requests below call them as a client's remote call would.
   Levels and thresholds are in mBA (1/100 dBA); a threshold is written <threshold>:<hysteresis>.
     NLDGetApiVersion                          -> OK <rc> <major> <minor>
     RegisterNLDThresholds <key> [t:h ...]     -> OK <rc> <n> <status per threshold...>
     UnregisterNLDThresholds <key> [t:h ...]   -> OK <rc> <n> <status per threshold...>
     GetRegisteredNLDThresholds                -> OK <rc> <n> <t:h...>
     GetNLDNotificationAsync <key>             -> (waits) OK <rc> <level> <t:h> <mask>
     CancelGetNLDNotificationAsync|DisconnectNLDClient|RegisterForPeriodicReports|
     UnregisterPeriodicReports <key>           -> OK <rc> */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NLD_MAX_THRESHOLDS 10

#pragma pack(push, 1)
typedef struct { uint16_t threshold_mBA, histeresis_mBA; } nld_threshold;
typedef struct { uint32_t count; nld_threshold list[NLD_MAX_THRESHOLDS]; } nld_thresholds;
typedef struct { uint32_t count; int32_t list[NLD_MAX_THRESHOLDS]; } nld_results;
typedef struct { uint16_t level_mBA; nld_threshold threshold; uint16_t mask; } nld_report;
#pragma pack(pop)

typedef int32_t (*version_fn)(uint32_t *major, uint32_t *minor);
typedef int32_t (*report_fn)(uint64_t key, nld_report *report);
typedef int32_t (*key_fn)(uint64_t key);
typedef int32_t (*lists_fn)(uint64_t key, nld_thresholds *thresholds, nld_results *results);
typedef int32_t (*list_fn)(nld_thresholds *thresholds);

static void *version_cb, *notification_cb, *cancel_cb, *register_cb, *unregister_cb, *registered_cb,
    *disconnect_cb, *periodic_cb, *unperiodic_cb;

#define NLD_SETTER(export, slot) \
    void export(void *cb) { __atomic_store_n(&slot, cb, __ATOMIC_SEQ_CST); }
NLD_SETTER(SetNLDGetApiVersionDelegate, version_cb)
NLD_SETTER(SetGetNLDNotificationAsyncDelegate, notification_cb)
NLD_SETTER(SetCancelGetNLDNotificationAsyncDelegate, cancel_cb)
NLD_SETTER(SetRegisterNLDThresholdsDelegate, register_cb)
NLD_SETTER(SetUnregisterNLDThresholdsDelegate, unregister_cb)
NLD_SETTER(SetGetRegisteredNLDThresholdsDelegate, registered_cb)
NLD_SETTER(SetDisconnectNLDClientDelegate, disconnect_cb)
NLD_SETTER(SetRegisterForPeriodicReportsDelegate, periodic_cb)
NLD_SETTER(SetUnregisterPeriodicReportsDelegate, unperiodic_cb)

/* The callback now, or NULL with the reply set (the service may unregister it meanwhile). */
static void *load(void **slot, const char *name, char *reply, size_t cap)
{
    void *cb = __atomic_load_n(slot, __ATOMIC_SEQ_CST);
    if (!cb) snprintf(reply, cap, "ERR %s: no delegate registered", name);
    return cb;
}

static int parse_key(int argc, char **argv, uint64_t *key, char *reply, size_t cap)
{
    char *end;
    if (argc >= 2) {
        *key = strtoull(argv[1], &end, 0);
        if (*end == 0) return 0;
    }
    snprintf(reply, cap, "ERR usage: %s <client key> ...", argv[0]);
    return -1;
}

static void version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    version_fn f = (version_fn)load(&version_cb, argv[0], reply, cap);
    if (!f) return;
    int32_t rc = f(&major, &minor);
    snprintf(reply, cap, "OK %d %u %u", rc, major, minor);
}
RPC_CALL(NLDGetApiVersion, version_cb, version)

/* Register/Unregister: the thresholds after the key, at most NLD_MAX_THRESHOLDS (none is allowed:
   the service answers it). */
static void thresholds_call(void **slot, int argc, char **argv, char *reply, size_t cap)
{
    uint64_t key;
    nld_thresholds in = { 0 };
    nld_results out = { 0 };
    if (parse_key(argc, argv, &key, reply, cap)) return;
    if (argc - 2 > NLD_MAX_THRESHOLDS) {
        snprintf(reply, cap, "ERR at most %d thresholds", NLD_MAX_THRESHOLDS);
        return;
    }
    for (int i = 2; i < argc; i++) {
        unsigned t, h;
        char extra;
        if (sscanf(argv[i], "%u:%u%c", &t, &h, &extra) != 2 || t > 0xffff || h > 0xffff) {
            snprintf(reply, cap, "ERR threshold %s: expected <threshold_mBA>:<hysteresis_mBA>", argv[i]);
            return;
        }
        in.list[in.count++] = (nld_threshold){ (uint16_t)t, (uint16_t)h };
    }
    lists_fn f = (lists_fn)load(slot, argv[0], reply, cap);
    if (!f) return;
    int32_t rc = f(key, &in, &out);
    size_t n = snprintf(reply, cap, "OK %d %u", rc, out.count);
    for (uint32_t i = 0; i < out.count && i < NLD_MAX_THRESHOLDS && n < cap; i++)
        n += snprintf(reply + n, cap - n, " %d", out.list[i]);
}

static void register_thresholds(int argc, char **argv, char *reply, size_t cap)
{
    thresholds_call(&register_cb, argc, argv, reply, cap);
}
RPC_CALL(RegisterNLDThresholds, register_cb, register_thresholds)

static void unregister_thresholds(int argc, char **argv, char *reply, size_t cap)
{
    thresholds_call(&unregister_cb, argc, argv, reply, cap);
}
RPC_CALL(UnregisterNLDThresholds, unregister_cb, unregister_thresholds)

static void registered(int argc, char **argv, char *reply, size_t cap)
{
    nld_thresholds list = { 0 };
    list_fn f = (list_fn)load(&registered_cb, argv[0], reply, cap);
    if (!f) return;
    int32_t rc = f(&list);
    size_t n = snprintf(reply, cap, "OK %d %u", rc, list.count);
    for (uint32_t i = 0; i < list.count && i < NLD_MAX_THRESHOLDS && n < cap; i++)
        n += snprintf(reply + n, cap - n, " %u:%u", list.list[i].threshold_mBA, list.list[i].histeresis_mBA);
}
RPC_CALL(GetRegisteredNLDThresholds, registered_cb, registered)

/* Blocks until the service has a report for the client or a Cancel ends the wait. */
static void notification(int argc, char **argv, char *reply, size_t cap)
{
    uint64_t key;
    nld_report report = { 0 };
    report_fn f;
    if (parse_key(argc, argv, &key, reply, cap) || !(f = (report_fn)load(&notification_cb, argv[0], reply, cap))) return;
    int32_t rc = f(key, &report);
    snprintf(reply, cap, "OK %d %u %u:%u %u", rc, report.level_mBA, report.threshold.threshold_mBA,
             report.threshold.histeresis_mBA, report.mask);
}
RPC_CALL(GetNLDNotificationAsync, notification_cb, notification)

static void key_call(void **slot, int argc, char **argv, char *reply, size_t cap)
{
    uint64_t key;
    key_fn f;
    if (parse_key(argc, argv, &key, reply, cap) || !(f = (key_fn)load(slot, argv[0], reply, cap))) return;
    snprintf(reply, cap, "OK %d", f(key));
}

static void cancel(int argc, char **argv, char *reply, size_t cap) { key_call(&cancel_cb, argc, argv, reply, cap); }
RPC_CALL(CancelGetNLDNotificationAsync, cancel_cb, cancel)
static void disconnect(int argc, char **argv, char *reply, size_t cap) { key_call(&disconnect_cb, argc, argv, reply, cap); }
RPC_CALL(DisconnectNLDClient, disconnect_cb, disconnect)
static void periodic(int argc, char **argv, char *reply, size_t cap) { key_call(&periodic_cb, argc, argv, reply, cap); }
RPC_CALL(RegisterForPeriodicReports, periodic_cb, periodic)
static void unperiodic(int argc, char **argv, char *reply, size_t cap) { key_call(&unperiodic_cb, argc, argv, reply, cap); }
RPC_CALL(UnregisterPeriodicReports, unperiodic_cb, unperiodic)
