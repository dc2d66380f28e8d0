/* Stand-in for the wake-on-voice part of RpcServer.dll: the multi-assistant setup callbacks
   (SetIntelMultiPaSetupProxy...Delegate) and the client proxy callbacks
   (SetIntelClientProxyCp...Delegate). A client's request `Name args...` calls the stored
   callback and replies `OK <rc> <out values...>`.
   GUIDs are written as text; strings are passed as UTF-16; parameter values as hex bytes. */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- multi-assistant setup ---- */
static void *subscribe_slot, *unsubscribe_slot, *register_pdt_slot, *register_udt_slot, *add_sv_slot,
    *unregister_pdt_slot, *unregister_udt_slot, *remove_sv_slot, *query_capabilities_slot,
    *query_language_slot, *api_version_slot, *set_parameter_slot, *get_parameter_slot;

#define SETTER(name, slot) \
    uint32_t SetIntelMultiPaSetupProxy##name##Delegate(void *cb) \
    { __atomic_store_n(&slot, cb, __ATOMIC_SEQ_CST); return 0; }

SETTER(AssistantSubscribe, subscribe_slot)
SETTER(RegisterPdt, register_pdt_slot)
SETTER(RegisterUdt, register_udt_slot)
SETTER(AddSv, add_sv_slot)
SETTER(UnregisterPdt, unregister_pdt_slot)
SETTER(UnregisterUdt, unregister_udt_slot)
SETTER(RemoveSv, remove_sv_slot)
SETTER(QueryCapabilities, query_capabilities_slot)
SETTER(QueryCurrentLanguage, query_language_slot)
SETTER(GetMultiPaApiVersion, api_version_slot)
SETTER(SetMultiPaParameter, set_parameter_slot)
SETTER(GetMultiPaParameter, get_parameter_slot)

void SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(void *cb)
{
    __atomic_store_n(&unsubscribe_slot, cb, __ATOMIC_SEQ_CST);
}

static void *slot(void **s) { return __atomic_load_n(s, __ATOMIC_SEQ_CST); }

/* Parses argv[i] as a GUID; on failure writes the error reply and returns -1. */
static int guid_arg(int argc, char **argv, int i, stub_guid *g, char *reply, size_t cap)
{
    if (i >= argc || stub_parse_guid(argv[i], g)) {
        snprintf(reply, cap, "ERR %s: argument %d must be a GUID", argv[0], i);
        return -1;
    }
    return 0;
}

static int usage(int argc, int need, char **argv, const char *text, char *reply, size_t cap)
{
    if (argc >= need) return 0;
    snprintf(reply, cap, "ERR usage: %s %s", argv[0], text);
    return -1;
}

static uint32_t num(const char *s) { return (uint32_t)strtoul(s, NULL, 0); }

/* UTF-16 copy of a UTF-8 argument (NULL for a missing argument); free() it. */
static uint16_t *wide(int argc, char **argv, int i)
{
    if (i >= argc) return NULL;
    size_t n = strlen(argv[i]) + 1;
    uint16_t *w = malloc(n * sizeof *w);
    if (w) stub_utf8_to_utf16(argv[i], w, n);
    return w;
}

static void assistant_subscribe(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 4, argv, "<guid> <vendor> <language id>", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint16_t *vendor = wide(argc, argv, 2);
    uint32_t rc = ((uint32_t (*)(stub_guid, uint16_t *, uint32_t))slot(&subscribe_slot))(g, vendor, num(argv[3]));
    free(vendor);
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(AssistantSubscribe, subscribe_slot, assistant_subscribe)

static void assistant_unsubscribe(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (guid_arg(argc, argv, 1, &g, reply, cap)) return;
    ((void (*)(stub_guid))slot(&unsubscribe_slot))(g);
    snprintf(reply, cap, "OK 0");
}
RPC_CALL(AssistantUnsubscribe, unsubscribe_slot, assistant_unsubscribe)

static void register_pdt(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t))slot(&register_pdt_slot))(g, argc > 2 ? num(argv[2]) : 0);
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(RegisterPdt, register_pdt_slot, register_pdt)

static void register_udt(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 4, argv, "<guid> <udt id> <model path> [reserved] [flags]", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint16_t *path = wide(argc, argv, 3), *reserved = wide(argc, argv, 4);
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint16_t *, uint16_t *, uint32_t))slot(&register_udt_slot))(
        g, num(argv[2]), path, reserved, argc > 5 ? num(argv[5]) : 0);
    free(path);
    free(reserved);
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(RegisterUdt, register_udt_slot, register_udt)

static void add_sv(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 5, argv, "<guid> <udt id> <sv id> <model path> [reserved]", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint16_t *path = wide(argc, argv, 4), *reserved = wide(argc, argv, 5);
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint32_t, uint16_t *, uint16_t *))slot(&add_sv_slot))(
        g, num(argv[2]), num(argv[3]), path, reserved);
    free(path);
    free(reserved);
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(AddSv, add_sv_slot, add_sv)

static void unregister_pdt(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (guid_arg(argc, argv, 1, &g, reply, cap)) return;
    snprintf(reply, cap, "OK %u", ((uint32_t (*)(stub_guid))slot(&unregister_pdt_slot))(g));
}
RPC_CALL(UnregisterPdt, unregister_pdt_slot, unregister_pdt)

static void unregister_udt(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 3, argv, "<guid> <udt id>", reply, cap) || guid_arg(argc, argv, 1, &g, reply, cap)) return;
    snprintf(reply, cap, "OK %u", ((uint32_t (*)(stub_guid, uint32_t))slot(&unregister_udt_slot))(g, num(argv[2])));
}
RPC_CALL(UnregisterUdt, unregister_udt_slot, unregister_udt)

static void remove_sv(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 4, argv, "<guid> <udt id> <sv id>", reply, cap) || guid_arg(argc, argv, 1, &g, reply, cap)) return;
    snprintf(reply, cap, "OK %u",
             ((uint32_t (*)(stub_guid, uint32_t, uint32_t))slot(&remove_sv_slot))(g, num(argv[2]), num(argv[3])));
}
RPC_CALL(RemoveSv, remove_sv_slot, remove_sv)

/* QueryCapabilities <vendor> [capacity]: the caller's buffer holds capacity languages (0: size
   query, NULL buffer); replies OK <rc> <count> <language ids...>. */
static void query_capabilities(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<vendor> [capacity]", reply, cap)) return;
    uint16_t capacity = argc > 2 ? (uint16_t)num(argv[2]) : 16, count = capacity;
    uint32_t *languages = capacity ? calloc(capacity, sizeof *languages) : NULL;
    uint16_t *vendor = wide(argc, argv, 1);
    uint32_t rc = ((uint32_t (*)(uint16_t *, uint16_t *, uint32_t *))slot(&query_capabilities_slot))(vendor, &count, languages);
    size_t n = snprintf(reply, cap, "OK %u %u", rc, count);
    for (int i = 0; languages && rc == 0 && i < count && i < capacity && n < cap; i++)
        n += snprintf(reply + n, cap - n, " 0x%x", languages[i]);
    free(vendor);
    free(languages);
}
RPC_CALL(QueryCapabilities, query_capabilities_slot, query_capabilities)

static void query_current_language(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t language = 0;
    uint16_t active = 0;
    uint32_t rc = ((uint32_t (*)(uint32_t *, uint16_t *))slot(&query_language_slot))(&language, &active);
    snprintf(reply, cap, "OK %u 0x%x %u", rc, language, active);
}
RPC_CALL(QueryCurrentLanguage, query_language_slot, query_current_language)

static void get_api_version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    ((void (*)(uint32_t *, uint32_t *))slot(&api_version_slot))(&major, &minor);
    snprintf(reply, cap, "OK 0 %u %u", major, minor);
}
RPC_CALL(GetMultiPaApiVersion, api_version_slot, get_api_version)

/* SetMultiPaParameter <guid> <parameter id> <value as hex bytes> [non-volatile 0|1] */
static void set_parameter(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    uint8_t value[256];
    if (usage(argc, 4, argv, "<guid> <parameter id> <hex value> [non-volatile]", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    int size = stub_hex_to_bytes(argv[3], value, sizeof value);
    if (size < 0) {
        snprintf(reply, cap, "ERR %s: bad hex value", argv[0]);
        return;
    }
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint32_t, int32_t, uint8_t *, uint32_t))slot(&set_parameter_slot))(
        g, num(argv[2]), 0, argc > 4 ? (int32_t)num(argv[4]) : 0, value, (uint32_t)size);
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(SetMultiPaParameter, set_parameter_slot, set_parameter)

/* GetMultiPaParameter <guid> <parameter id> [buffer size]: without a size (NULL buffer) only the
   size comes back; replies OK <rc> <size> <value as hex>. */
static void get_parameter(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    uint8_t value[256] = {0};
    char hex[513] = "";
    if (usage(argc, 3, argv, "<guid> <parameter id> [buffer size]", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint32_t size = argc > 3 ? num(argv[3]) : 0;
    if (size > sizeof value) size = sizeof value;
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint32_t, uint8_t *, uint32_t *))slot(&get_parameter_slot))(
        g, num(argv[2]), 0, argc > 3 ? value : NULL, &size);
    if (argc > 3 && rc == 0) stub_bytes_to_hex(value, size <= sizeof value ? size : sizeof value, hex, sizeof hex);
    snprintf(reply, cap, "OK %u %u %s", rc, size, hex);
}
RPC_CALL(GetMultiPaParameter, get_parameter_slot, get_parameter)

/* ---- client proxy (detection stream): a voice assistant's calls. <pid> is the client's process
   (a running process, e.g. the shell's $$); a shared memory name "-" is none (the service keeps the
   audio in its own buffer). The client's wake-up event is made here, one per pid, when a stream is
   created; CpWaitEvent shows whether the service signalled it. ---- */
void *wov_cp_slots[13];

#define CP_SETTER(index, name) \
    int32_t SetIntelClientProxy##name##Delegate(void *cb) \
    { __atomic_store_n(&wov_cp_slots[index], cb, __ATOMIC_SEQ_CST); return 0; }

CP_SETTER(0, CpQuery)
CP_SETTER(1, CpMicArrayQuery)
CP_SETTER(2, CpCreateStreamV1)
CP_SETTER(3, CpCreateStreamV2)
CP_SETTER(4, CpCreateStreamV3)
CP_SETTER(5, CpDestroyStream)
CP_SETTER(6, CpStart)
CP_SETTER(7, CpStop)
CP_SETTER(8, CpGetBuffer)
CP_SETTER(9, CpEventQuery)
CP_SETTER(10, CpFarfieldSupportQuery)
CP_SETTER(11, CpAudioFormatQuery)
CP_SETTER(12, CpApiVersionQuery)

#define CP(i) slot(&wov_cp_slots[i])
#define MAX_CLIENTS 16

static pthread_mutex_t events_lock = PTHREAD_MUTEX_INITIALIZER;
static struct { uint32_t pid; void *event; } events[MAX_CLIENTS];

/* Sets the wake-up event of pid (NULL: none) and returns the one it had. */
static void *set_event(uint32_t pid, void *event)
{
    void *old = NULL;
    pthread_mutex_lock(&events_lock);
    int i, free_i = -1;
    for (i = 0; i < MAX_CLIENTS && !(events[i].event && events[i].pid == pid); i++)
        if (free_i < 0 && !events[i].event) free_i = i;
    if (i < MAX_CLIENTS) old = events[i].event;
    else i = free_i;
    if (i >= 0) {
        events[i].pid = pid;
        events[i].event = event;
    }
    pthread_mutex_unlock(&events_lock);
    return old;
}

static void *get_event(uint32_t pid)
{
    void *event = set_event(pid, NULL);
    set_event(pid, event);
    return event;
}

static uint16_t *memory_name(int argc, char **argv, int i)
{
    return i < argc && strcmp(argv[i], "-") ? wide(argc, argv, i) : NULL;
}

/* CpQuery <application guid> <pid>: OK <rc> <vendor> <dsp pp> <dingless> <cs detection> <mics>
   <loopback channels> <default pp> <coordinates> */
static void cp_query(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid g;
    if (usage(argc, 3, argv, "<application guid> <pid>", reply, cap) || guid_arg(argc, argv, 1, &g, reply, cap)) return;
    uint16_t vendor[256] = {0};
    char name[256];
    uint32_t size = 0, mics = 0, loopback = 0, pp = 0, coordinates = 0;
    int32_t dsp = 0, dingless = 0, cs = 0;
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint32_t *, uint16_t *, int32_t *, int32_t *, int32_t *, uint32_t *,
                                 uint32_t *, uint32_t *, uint32_t *))CP(0))(
        g, num(argv[2]), &size, vendor, &dsp, &dingless, &cs, &mics, &loopback, &pp, &coordinates);
    stub_utf16_to_utf8(vendor, name, sizeof name);
    snprintf(reply, cap, "OK %u %s %d %d %d %u %u %u %u", rc, name[0] ? name : "-", dsp, dingless, cs, mics, loopback, pp, coordinates);
}
RPC_CALL(CpQuery, wov_cp_slots[0], cp_query)

typedef struct { uint16_t usType; int16_t x, y, z, vertical, horizontal; } __attribute__((packed)) mic_coordinates;
typedef struct {
    uint16_t usVersion, usMicArrayType;
    int16_t wVerticalAngleBegin, wVerticalAngleEnd, wHorizontalAngleBegin, wHorizontalAngleEnd;
    uint16_t usFrequencyBandLo, usFrequencyBandHi, usNumberOfMicrophones;
    mic_coordinates KsMicCoord[8];
} __attribute__((packed)) mic_array_geometry;                    /* KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER */

/* CpMicArrayQuery <pid>: OK <rc> <array type> <microphones> <vertical angles> <horizontal angles>
   <frequency band> <x,y,z of each microphone> */
static void cp_mic_array_query(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid>", reply, cap)) return;
    mic_array_geometry g = {0};
    uint32_t rc = ((uint32_t (*)(uint32_t, mic_array_geometry *))CP(1))(num(argv[1]), &g);
    size_t n = snprintf(reply, cap, "OK %u %u %u %d..%d %d..%d %u-%u", rc, g.usMicArrayType, g.usNumberOfMicrophones,
                        g.wVerticalAngleBegin, g.wVerticalAngleEnd, g.wHorizontalAngleBegin, g.wHorizontalAngleEnd,
                        g.usFrequencyBandLo, g.usFrequencyBandHi);
    for (int i = 0; rc == 0 && i < g.usNumberOfMicrophones && i < 8 && n < cap; i++)
        n += snprintf(reply + n, cap - n, " %d,%d,%d", g.KsMicCoord[i].x, g.KsMicCoord[i].y, g.KsMicCoord[i].z);
}
RPC_CALL(CpMicArrayQuery, wov_cp_slots[1], cp_mic_array_query)

/* Calls a stream creation with a new wake-up event for pid; replies OK <rc>. */
static void create_stream(uint32_t pid, uint32_t (*call)(void *event, void *args), void *args, char *reply, size_t cap)
{
    void *event = stub_mono_event_create();
    if (!event) {
        snprintf(reply, cap, "ERR cannot make the wake-up event");
        return;
    }
    void *old = set_event(pid, event);
    uint32_t rc = call(event, args);
    if (rc) set_event(pid, old);   /* no stream: the client keeps the event it had */
    snprintf(reply, cap, "OK %u", rc);
}

struct create_args { int argc; char **argv; };

static uint32_t call_v1(void *event, void *a)
{
    char **argv = ((struct create_args *)a)->argv;
    uint16_t *name = memory_name(((struct create_args *)a)->argc, argv, 2);
    uint32_t rc = ((uint32_t (*)(uint32_t, uint16_t *, uint32_t, uint32_t, void *))CP(2))(
        num(argv[1]), name, num(argv[3]), num(argv[4]), event);
    free(name);
    return rc;
}

static uint32_t call_v2(void *event, void *a)
{
    int argc = ((struct create_args *)a)->argc;
    char **argv = ((struct create_args *)a)->argv;
    uint16_t *pp = memory_name(argc, argv, 2), *raw = memory_name(argc, argv, 3);
    uint32_t rc = ((uint32_t (*)(uint32_t, uint16_t *, uint16_t *, uint32_t, void *))CP(3))(
        num(argv[1]), pp, raw, num(argv[4]), event);
    free(pp);
    free(raw);
    return rc;
}

static uint32_t call_v3(void *event, void *a)
{
    int argc = ((struct create_args *)a)->argc;
    char **argv = ((struct create_args *)a)->argv;
    stub_guid g;
    stub_parse_guid(argv[1], &g);
    uint16_t *pp = memory_name(argc, argv, 3), *raw = memory_name(argc, argv, 4);
    uint32_t rc = ((uint32_t (*)(stub_guid, uint32_t, uint16_t *, uint16_t *, uint32_t, void *))CP(4))(
        g, num(argv[2]), pp, raw, num(argv[5]), event);
    free(pp);
    free(raw);
    return rc;
}

/* CpCreateStreamV1 <pid> <shared memory|-> <wake-up mode> <stream type> */
static void cp_create_stream_v1(int argc, char **argv, char *reply, size_t cap)
{
    struct create_args a = { argc, argv };
    if (usage(argc, 5, argv, "<pid> <shared memory|-> <wake-up mode> <stream type>", reply, cap)) return;
    create_stream(num(argv[1]), call_v1, &a, reply, cap);
}
RPC_CALL(CpCreateStreamV1, wov_cp_slots[2], cp_create_stream_v1)

/* CpCreateStreamV2 <pid> <pp shared memory|-> <raw shared memory|-> <wake-up mode> */
static void cp_create_stream_v2(int argc, char **argv, char *reply, size_t cap)
{
    struct create_args a = { argc, argv };
    if (usage(argc, 5, argv, "<pid> <pp shared memory|-> <raw shared memory|-> <wake-up mode>", reply, cap)) return;
    create_stream(num(argv[1]), call_v2, &a, reply, cap);
}
RPC_CALL(CpCreateStreamV2, wov_cp_slots[3], cp_create_stream_v2)

/* CpCreateStreamV3 <application guid> <pid> <pp shared memory|-> <raw shared memory|-> <wov mode> */
static void cp_create_stream_v3(int argc, char **argv, char *reply, size_t cap)
{
    struct create_args a = { argc, argv };
    stub_guid g;
    if (usage(argc, 6, argv, "<application guid> <pid> <pp shared memory|-> <raw shared memory|-> <wov mode>", reply, cap) ||
        guid_arg(argc, argv, 1, &g, reply, cap)) return;
    create_stream(num(argv[2]), call_v3, &a, reply, cap);
}
RPC_CALL(CpCreateStreamV3, wov_cp_slots[4], cp_create_stream_v3)

static void cp_destroy_stream(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid>", reply, cap)) return;
    uint32_t rc = ((uint32_t (*)(uint32_t))CP(5))(num(argv[1]));
    if (rc == 0) set_event(num(argv[1]), NULL);   /* the service closed it */
    snprintf(reply, cap, "OK %u", rc);
}
RPC_CALL(CpDestroyStream, wov_cp_slots[5], cp_destroy_stream)

static void cp_start(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid>", reply, cap)) return;
    snprintf(reply, cap, "OK %u", ((uint32_t (*)(uint32_t))CP(6))(num(argv[1])));
}
RPC_CALL(CpStart, wov_cp_slots[6], cp_start)

/* CpStop <pid> [re-arm 0|1] */
static void cp_stop(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid> [re-arm 0|1]", reply, cap)) return;
    snprintf(reply, cap, "OK %u", ((uint32_t (*)(uint32_t, int32_t))CP(7))(num(argv[1]), argc > 2 ? (int32_t)num(argv[2]) : 1));
}
RPC_CALL(CpStop, wov_cp_slots[7], cp_stop)

/* CpGetBuffer <pid> <pre-processed 0|1> <buffer size>: OK <rc> <bytes read> <bytes as hex>; with
   size 0 the service tells how many bytes are there to read (and gives none). */
static void cp_get_buffer(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 4, argv, "<pid> <pre-processed 0|1> <buffer size>", reply, cap)) return;
    uint32_t size = num(argv[3]), given = size, max = (uint32_t)(cap - 64) / 2;
    if (size > max) {
        snprintf(reply, cap, "ERR %s: at most %u bytes a read", argv[0], max);
        return;
    }
    uint8_t *buffer = calloc(1, size + 1);
    if (!buffer) {
        snprintf(reply, cap, "ERR %s: out of memory", argv[0]);
        return;
    }
    uint32_t rc = ((uint32_t (*)(uint32_t, int32_t, uint8_t *, uint32_t *))CP(8))(num(argv[1]), (int32_t)num(argv[2]), buffer, &size);
    if (rc) size = 0;   /* on an error the service leaves the size as it was given */
    size_t n = snprintf(reply, cap, "OK %u %u ", rc, size);
    stub_bytes_to_hex(buffer, size <= given ? size : given, reply + n, cap - n);
    free(buffer);
}
RPC_CALL(CpGetBuffer, wov_cp_slots[8], cp_get_buffer)

/* CpEventQuery <pid>: OK <rc> <onset begin> <onset end> <onset discontinuous> <key phrase begin>
   <key phrase end> <discontinuity> <key phrase id> <sv score> <kpd score> (positions in frames) */
static void cp_event_query(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid>", reply, cap)) return;
    uint32_t onset_begin = 0, onset_end = 0, kp_begin = 0, kp_end = 0, discontinuity = 0;
    int32_t onset_discontinuous = 0;
    uint16_t kp_id = 0;
    int16_t sv_score = 0, kpd_score = 0;
    uint32_t rc = ((uint32_t (*)(uint32_t, uint32_t *, uint32_t *, int32_t *, uint32_t *, uint32_t *, uint32_t *, uint16_t *,
                                 int16_t *, int16_t *))CP(9))(
        num(argv[1]), &onset_begin, &onset_end, &onset_discontinuous, &kp_begin, &kp_end, &discontinuity, &kp_id, &sv_score, &kpd_score);
    snprintf(reply, cap, "OK %u %u %u %d %u %u %u %u %d %d", rc, onset_begin, onset_end, onset_discontinuous, kp_begin, kp_end,
             discontinuity, kp_id, sv_score, kpd_score);
}
RPC_CALL(CpEventQuery, wov_cp_slots[9], cp_event_query)

static void cp_farfield_support_query(int argc, char **argv, char *reply, size_t cap)
{
    int32_t supported = 0;
    uint32_t rc = ((uint32_t (*)(int32_t *))CP(10))(&supported);
    snprintf(reply, cap, "OK %u %d", rc, supported);
}
RPC_CALL(CpFarfieldSupportQuery, wov_cp_slots[10], cp_farfield_support_query)

/* OK <rc> <mic channels> <reference channels> <bit depth> <container size> <reserved> */
static void cp_audio_format_query(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t mics = 0, refs = 0, bits = 0, container = 0, reserved = 0;
    uint32_t rc = ((uint32_t (*)(uint32_t *, uint32_t *, uint32_t *, uint32_t *, uint32_t *))CP(11))(&mics, &refs, &bits, &container, &reserved);
    snprintf(reply, cap, "OK %u %u %u %u %u %u", rc, mics, refs, bits, container, reserved);
}
RPC_CALL(CpAudioFormatQuery, wov_cp_slots[11], cp_audio_format_query)

static void cp_api_version_query(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    uint32_t rc = ((uint32_t (*)(uint32_t *, uint32_t *))CP(12))(&major, &minor);
    snprintf(reply, cap, "OK %u %u %u", rc, major, minor);
}
RPC_CALL(CpApiVersionQuery, wov_cp_slots[12], cp_api_version_query)

/* CpWaitEvent <pid> [ms, default 5000]: the client waits on its wake-up event;
   OK signalled | OK timeout. */
static void cp_wait_event(int argc, char **argv, char *reply, size_t cap)
{
    if (usage(argc, 2, argv, "<pid> [ms]", reply, cap)) return;
    void *event = get_event(num(argv[1]));
    int r = event ? stub_mono_event_wait(event, argc > 2 ? (int)num(argv[2]) : 5000) : -1;
    if (r < 0) snprintf(reply, cap, "ERR %s: no stream for pid %s", argv[0], argv[1]);
    else snprintf(reply, cap, "OK %s", r ? "signalled" : "timeout");
}
__attribute__((constructor)) static void rpc_reg_CpWaitEvent(void) { rpc_register("CpWaitEvent", NULL, cp_wait_event); }
