/* Stand-in for RpcServer.dll's ACA2 API (Set...Aca2...Delegate exports): keeps the callbacks the
   ACA2 feature registers and lets a local client call them (<client> is a number; a GUID list
   is comma-separated, "-" for none):
     GetAca2ApiVersion                       -> OK <rc> <major> <minor>
     GetAca2Capabilities                     -> OK <rc> <n> <scene>... <m> <event>...
     GetAca2DetectorToNameMap                -> OK <rc> <n> <scene>=<name>... <m> <event>=<name>...
     StartAca2SoundDetect <client> <scenes> <events>   -> OK <rc>
     GetAca2NotificationAsync <client>       -> OK <rc> <privacy> <count> <detected> <timestamp ms> <detector>:<state>:<score>...
     CancelAca2NotificationAsync <client>    -> OK <rc>   (also StopAca2SoundDetect, DisconnectAca2Client) */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_GUIDS 64

typedef struct { uint8_t privacy, count, detected, reserved; uint32_t timestamp; } report_header;   /* AcaDetectorReportsHeader */
typedef struct { stub_guid id; uint8_t state, reserved; int16_t score; } report_result;            /* AcaDetectorResult */
typedef struct __attribute__((packed)) { stub_guid id; char name[32]; } name_mapping;             /* GuidToNameMapping */

typedef int32_t (*version_fn)(uint32_t *, uint32_t *);
typedef int32_t (*lists_fn)(uint32_t *, void **, uint32_t *, void **);
typedef int32_t (*wait_fn)(uint64_t, report_header *, report_result **);
typedef int32_t (*client_fn)(uint64_t);
typedef int32_t (*start_fn)(uint64_t, uint32_t, const stub_guid *, uint32_t, const stub_guid *);

static void *version_cb, *caps_cb, *names_cb, *wait_cb, *cancel_cb, *start_cb, *stop_cb, *disconnect_cb;

#define SETTER(name, slot) void name(void *cb) { __atomic_store_n(&slot, cb, __ATOMIC_SEQ_CST); }
SETTER(SetGetAca2ApiVersionDelegate, version_cb)
SETTER(SetGetAca2CapabilitiesDelegate, caps_cb)
SETTER(SetGetAca2DetectorToNameMapDelegate, names_cb)
SETTER(SetGetAca2NotificationAsyncDelegate, wait_cb)
SETTER(SetCancelAca2NotificationAsyncDelegate, cancel_cb)
SETTER(SetStartAca2SoundDetectDelegate, start_cb)
SETTER(SetStopAca2SoundDetectDelegate, stop_cb)
SETTER(SetDisconnectAca2ClientDelegate, disconnect_cb)

#define LOAD(slot) __atomic_load_n(&slot, __ATOMIC_SEQ_CST)

static void version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    int32_t rc = ((version_fn)LOAD(version_cb))(&major, &minor);
    snprintf(reply, cap, "OK %d %u %u", rc, major, minor);
}

/* Both lists come back as memory the server frees (CoTaskMem: free). */
static void lists(void *cb, int names, int argc, char **argv, char *reply, size_t cap)
{
    uint32_t count[2] = { 0, 0 };
    void *list[2] = { NULL, NULL };
    int32_t rc = ((lists_fn)cb)(&count[0], &list[0], &count[1], &list[1]);
    size_t n = snprintf(reply, cap, "OK %d", rc);
    for (int k = 0; k < 2; k++) {
        n += snprintf(reply + n, cap - n, " %u", count[k]);
        for (uint32_t i = 0; list[k] && i < count[k] && n + 80 < cap; i++) {
            char text[37];
            if (names) {
                name_mapping *m = (name_mapping *)list[k] + i;
                stub_guid id = m->id;
                stub_format_guid(&id, text);
                n += snprintf(reply + n, cap - n, " %s=%.32s", text, m->name);
            } else {
                stub_format_guid((stub_guid *)list[k] + i, text);
                n += snprintf(reply + n, cap - n, " %s", text);
            }
        }
        free(list[k]);
    }
}
static void caps(int c, char **v, char *r, size_t n) { lists(LOAD(caps_cb), 0, c, v, r, n); }
static void names(int c, char **v, char *r, size_t n) { lists(LOAD(names_cb), 1, c, v, r, n); }

static int client_arg(int argc, char **argv, int need, uint64_t *client, char *reply, size_t cap)
{
    char *end;
    if (argc != need + 1 || !(*client = strtoull(argv[1], &end, 0), *end == 0 && argv[1][0])) {
        snprintf(reply, cap, "ERR usage: %s <client number>%s", argv[0], need > 1 ? " <scene guids|-> <event guids|->" : "");
        return 0;
    }
    return 1;
}

static int guid_list(const char *s, stub_guid *out, uint32_t *n, char *reply, size_t cap)
{
    char copy[4096], *save, *tok;
    *n = 0;
    if (!strcmp(s, "-")) return 1;
    snprintf(copy, sizeof copy, "%s", s);
    for (tok = strtok_r(copy, ",", &save); tok && *n < MAX_GUIDS; tok = strtok_r(NULL, ",", &save))
        if (stub_parse_guid(tok, &out[(*n)++])) { snprintf(reply, cap, "ERR bad GUID %s", tok); return 0; }
    return 1;
}

static void start(int argc, char **argv, char *reply, size_t cap)
{
    uint64_t client;
    stub_guid scenes[MAX_GUIDS], events[MAX_GUIDS];
    uint32_t nscenes, nevents;
    if (!client_arg(argc, argv, 3, &client, reply, cap) || !guid_list(argv[2], scenes, &nscenes, reply, cap)
        || !guid_list(argv[3], events, &nevents, reply, cap)) return;
    snprintf(reply, cap, "OK %d", ((start_fn)LOAD(start_cb))(client, nscenes, scenes, nevents, events));
}

static void wait_report(int argc, char **argv, char *reply, size_t cap)
{
    uint64_t client;
    report_header header = { 0 };
    report_result *results = NULL;
    if (!client_arg(argc, argv, 1, &client, reply, cap)) return;
    int32_t rc = ((wait_fn)LOAD(wait_cb))(client, &header, &results);
    size_t n = snprintf(reply, cap, "OK %d %u %u %u %u", rc, header.privacy, header.count, header.detected, header.timestamp);
    for (uint32_t i = 0; results && i < header.count && n + 60 < cap; i++) {
        char text[37];
        stub_format_guid(&results[i].id, text);
        n += snprintf(reply + n, cap - n, " %s:%u:%d", text, results[i].state, results[i].score);
    }
    free(results);
}

static void client_call(void *cb, int argc, char **argv, char *reply, size_t cap)
{
    uint64_t client;
    if (client_arg(argc, argv, 1, &client, reply, cap))
        snprintf(reply, cap, "OK %d", ((client_fn)cb)(client));
}
static void cancel(int c, char **v, char *r, size_t n) { client_call(LOAD(cancel_cb), c, v, r, n); }
static void stop(int c, char **v, char *r, size_t n) { client_call(LOAD(stop_cb), c, v, r, n); }
static void disconnect(int c, char **v, char *r, size_t n) { client_call(LOAD(disconnect_cb), c, v, r, n); }

RPC_CALL(GetAca2ApiVersion, version_cb, version)
RPC_CALL(GetAca2Capabilities, caps_cb, caps)
RPC_CALL(GetAca2DetectorToNameMap, names_cb, names)
RPC_CALL(GetAca2NotificationAsync, wait_cb, wait_report)
RPC_CALL(CancelAca2NotificationAsync, cancel_cb, cancel)
RPC_CALL(StartAca2SoundDetect, start_cb, start)
RPC_CALL(StopAca2SoundDetect, stop_cb, stop)
RPC_CALL(DisconnectAca2Client, disconnect_cb, disconnect)
