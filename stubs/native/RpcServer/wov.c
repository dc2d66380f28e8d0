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

/* ---- client proxy (detection stream) callbacks: stored here; their requests come with the
   detection stream job ---- */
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
