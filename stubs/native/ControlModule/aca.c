/* Stand-in for the ACA sound detection parts behind ControlModule.dll:
   - the ACA detector library client (CreateAcaDetectorDllClientInstance, ACADetectorGetCaps,
     ACADetectorBuildArmingData, ACADetectorVerifyDetection, DisposeAcaDetectorDllClient). The
     library file it is created for names the sounds the library detects, one a line
     "<module GUID> <sound GUID> <event|context|sound> <mnemonic>" ('#' starts a comment line).
     Its capabilities are those sounds; the arming data for sounds of a module is one blob with
     their GUIDs; a firmware detection record is verified when it names a sound of the module with
     a confidence of at least ACA_MIN_CONFIDENCE, and becomes the detection of that sound with the
     confidence (UInt32) as user data.
   - the DSP's ACA module on the ACA pin (endpoints.c: AcaPinId 1): the arm/disarm property set
     (data: a mode GUID), the audio-processing module list per mode (the ACA module in the first
     ACA_MODES modes), and the ACA IOCTL parameters (feature 0x40000): 1 arming data (mode GUID and
     the blob), 2 register / 3 unregister the notification event, 4 read a notification record.
   The person running it asks for a detection with the device command
   `aca_detect <sound GUID> [confidence]` (default 90): the armed mode detecting that sound queues
   a notification record and signals the registered event. */
#include "ks.h"
#include "ioctl.h"
#include "device.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define ACA_SET "658FF85C-E7C8-4FC5-A257-E9E578FFFC08"  /* arm / disarm */
#define IAP_SET "BAB2F7BC-9553-4608-9462-B185C928FA52"  /* audio-processing properties */
#define ACA_MODULE "E2A3C5D1-6F4B-4C7E-9D8A-1B2C3D4E5F60"
#define ACA_ARMING_BLOB "4D8B2E61-0C5A-4F3D-8E9B-7A6C5D4E3F21"
#define ACA_MODE_FMT "117BD14%d-32B8-4C82-A5BF-2AECE1BF75BF"    /* AcaModes 0..9 */
#define ACA_MODES 4
#define ACA_PIN 1
#define ACA_FEATURE 0x00040000u
#define ACA_MIN_CONFIDENCE 50
#define MAX_SOUNDS 16
#define MAX_RECORDS 16
#define NOTIFICATION_ACA 4                                        /* OedNotificationType.AcaDetection */

enum { ACA_BUFFER_TOO_SMALL = -1, ACA_OK, ACA_ERROR, ACA_INVALID_CONFIG, ACA_MISSING_CONFIG,
       ACA_INVALID_IP_PATH, ACA_BUFFER_NOT_INITIALIZED, ACA_INCORRECT_MODULE, ACA_INVALID_CONF_BLOB,
       ACA_VERIFICATION_FAILED };
#define ST_ALREADY_ARMED 0x800704DFu
#define ST_NOT_ARMED 0x8007056Bu
#define ST_INVALID_REQUEST 0xC0000010u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u

typedef struct { ks_property Property; uint32_t PinId, Reserved; } ksp_pin;
typedef struct { ksp_pin Pin; stub_guid Mode; } ksp_pin_mode;

#pragma pack(push, 1)
typedef struct { stub_guid module, sound; int32_t type; uint16_t mnemonic[32]; } sound_desc;  /* AcaSoundDesc */
typedef struct { uint32_t size, count; sound_desc sounds[]; } sound_list;                      /* AcaSoundList */
typedef struct { stub_guid sound; uint64_t start_pc, end_pc; uint32_t confidence; } fw_detection;
typedef struct {
    uint8_t type; uint64_t pc, data_size;                         /* OedNotification header */
    stub_guid mode; uint32_t event_id; stub_guid module; uint32_t size;   /* AcaNotification */
    fw_detection payload;
} record;
#pragma pack(pop)

struct aca_lib { char path[4096]; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static stub_guid module_id, blob_type, modes[ACA_MODES];
static struct { int armed, count; stub_guid sounds[MAX_SOUNDS]; } mode_state[ACA_MODES];
static void *event;
static record records[MAX_RECORDS];
static int nrecords;
static uint32_t event_id;

__attribute__((constructor)) static void aca_ids(void)
{
    char text[40];
    stub_parse_guid(ACA_MODULE, &module_id);
    stub_parse_guid(ACA_ARMING_BLOB, &blob_type);
    for (int i = 0; i < ACA_MODES; i++) {
        snprintf(text, sizeof text, ACA_MODE_FMT, i);
        stub_parse_guid(text, &modes[i]);
    }
}

static int same(const stub_guid *a, const stub_guid *b) { return !memcmp(a, b, sizeof(*a)); }

static int mode_index(const stub_guid *g)
{
    for (int i = 0; i < ACA_MODES; i++)
        if (same(g, &modes[i])) return i;
    return -1;
}

/* ---- the detector library ---- */

void *CreateAcaDetectorDllClientInstance(const uint16_t *path)
{
    struct aca_lib *lib = calloc(1, sizeof *lib);
    if (lib) stub_utf16_to_utf8(path, lib->path, sizeof lib->path);
    return lib;
}

void DisposeAcaDetectorDllClient(void *lib) { free(lib); }

/* The library's sounds: their count, -ACA_INVALID_CONFIG if a line is malformed, or
   -ACA_MISSING_CONFIG if the file cannot be read. */
static int load_sounds(const struct aca_lib *lib, sound_desc *out)
{
    static const char *types[] = { "event", "context", "sound" };
    char line[512], module[64], sound[64], type[16], name[64];
    FILE *f = lib ? fopen(lib->path, "r") : NULL;
    int n = 0, rc = 0;
    if (!f) return -ACA_MISSING_CONFIG;
    while (!rc && fgets(line, sizeof line, f)) {
        if (line[0] == '#' || sscanf(line, "%63s", module) != 1) continue;
        sound_desc d = { .type = -1 };
        if (n == MAX_SOUNDS || sscanf(line, "%63s %63s %15s %63s", module, sound, type, name) != 4 ||
            stub_parse_guid(module, &d.module) || stub_parse_guid(sound, &d.sound)) { rc = -ACA_INVALID_CONFIG; break; }
        for (int t = 0; t < 3; t++)
            if (!strcmp(type, types[t])) d.type = t;
        if (d.type < 0) { rc = -ACA_INVALID_CONFIG; break; }
        stub_utf8_to_utf16(name, d.mnemonic, 32);
        out[n++] = d;
    }
    fclose(f);
    return rc ? rc : n;
}

/* Index of the sound of the module among the library's sounds, or -1. */
static int find_sound(const sound_desc *sounds, int n, const stub_guid *module, const stub_guid *sound)
{
    for (int i = 0; i < n; i++)
        if (same(&sounds[i].module, module) && (!sound || same(&sounds[i].sound, sound))) return i;
    return -1;
}

/* The caller's buffer starts with its capacity; a smaller one gets the size needed. */
static int fits(void *buf, uint32_t need)
{
    uint32_t capacity;
    memcpy(&capacity, buf, 4);
    if (capacity < need) memcpy(buf, &need, 4);
    return capacity >= need;
}

int32_t ACADetectorGetCaps(struct aca_lib *lib, const char *ip_path, void *buf)
{
    sound_desc sounds[MAX_SOUNDS];
    struct stat st;
    if (!buf) return ACA_BUFFER_NOT_INITIALIZED;
    if (!ip_path || stat(ip_path, &st) || !S_ISDIR(st.st_mode)) return ACA_INVALID_IP_PATH;
    int n = load_sounds(lib, sounds);
    if (n <= 0) return n ? -n : ACA_MISSING_CONFIG;
    uint32_t need = sizeof(sound_list) + n * sizeof(sound_desc);
    if (!fits(buf, need)) return ACA_BUFFER_TOO_SMALL;
    sound_list *list = buf;
    list->size = need;
    list->count = n;
    memcpy(list->sounds, sounds, n * sizeof(sound_desc));
    return ACA_OK;
}

/* Blob list: header, count 1, then the blob's type, size and bytes: UInt32 n, n sound GUIDs. */
int32_t ACADetectorBuildArmingData(struct aca_lib *lib, stub_guid module, const sound_list *list, void *out)
{
    sound_desc sounds[MAX_SOUNDS];
    if (!list || !out) return ACA_BUFFER_NOT_INITIALIZED;
    int n = load_sounds(lib, sounds);
    if (n < 0) return -n;
    if (find_sound(sounds, n, &module, NULL) < 0) return ACA_INCORRECT_MODULE;
    if (list->count > MAX_SOUNDS) return ACA_INVALID_CONFIG;
    for (uint32_t i = 0; i < list->count; i++)
        if (!same(&list->sounds[i].module, &module) || find_sound(sounds, n, &module, &list->sounds[i].sound) < 0)
            return ACA_INVALID_CONFIG;
    uint32_t blob_size = 4 + list->count * sizeof(stub_guid);
    uint32_t need = 8 + sizeof(stub_guid) + 4 + blob_size, one = 1;
    if (!fits(out, need)) return ACA_BUFFER_TOO_SMALL;
    uint8_t *p = out;
    memcpy(p, &need, 4);
    memcpy(p + 4, &one, 4);
    memcpy(p + 8, &blob_type, sizeof(stub_guid));
    memcpy(p + 24, &blob_size, 4);
    memcpy(p + 28, &list->count, 4);
    for (uint32_t i = 0; i < list->count; i++)
        memcpy(p + 32 + i * sizeof(stub_guid), &list->sounds[i].sound, sizeof(stub_guid));
    return ACA_OK;
}

int32_t ACADetectorVerifyDetection(struct aca_lib *lib, stub_guid module, uint32_t size, const void *buf,
                                   uint64_t *start_pc, uint64_t *end_pc, void *out)
{
    sound_desc sounds[MAX_SOUNDS];
    fw_detection d;
    *start_pc = *end_pc = 0;
    if (!buf || !out) return ACA_BUFFER_NOT_INITIALIZED;
    if (size < sizeof(d)) return ACA_BUFFER_TOO_SMALL;
    int n = load_sounds(lib, sounds);
    if (n < 0) return -n;
    if (find_sound(sounds, n, &module, NULL) < 0) return ACA_INCORRECT_MODULE;
    memcpy(&d, buf, sizeof(d));
    if (find_sound(sounds, n, &module, &d.sound) < 0 || d.confidence < ACA_MIN_CONFIDENCE)
        return ACA_VERIFICATION_FAILED;
    uint32_t need = 4 + sizeof(stub_guid) + 4;
    if (!fits(out, need)) return ACA_BUFFER_TOO_SMALL;
    memcpy(out, &need, 4);
    memcpy((uint8_t *)out + 4, &d.sound, sizeof(stub_guid));
    memcpy((uint8_t *)out + 20, &d.confidence, 4);
    *start_pc = d.start_pc;
    *end_pc = d.end_pc;
    return ACA_OK;
}

/* ---- the DSP's ACA module ---- */

static uint32_t answer(const void *src, uint32_t size, void *data, uint32_t data_size, uint32_t *returned)
{
    *returned = size;
    if (!data && !data_size) return 0;
    if (data_size < size) return KS_STATUS_BUFFER_TOO_SMALL;
    memcpy(data, src, size);
    return 0;
}

/* Arm (0) / disarm (1) a mode on the ACA pin; disarming drops its armed sounds. */
static uint32_t aca_set(void *ks, const ks_property *prop, uint32_t prop_size, void *data,
                        uint32_t data_size, uint32_t *returned)
{
    const ksp_pin *p = (const ksp_pin *)prop;
    if (prop_size < sizeof(*p) || p->PinId != ACA_PIN || prop->Id > 1) return KS_STATUS_NOT_FOUND;
    int m = data_size >= sizeof(stub_guid) ? mode_index(data) : -1;
    if (m < 0 || !(prop->Flags & KSPROPERTY_TYPE_SET)) return ST_INVALID_REQUEST;
    uint32_t rc = 0;
    pthread_mutex_lock(&lock);
    if (prop->Id == 0) rc = mode_state[m].armed ? ST_ALREADY_ARMED : (mode_state[m].armed = 1, 0);
    else if (!mode_state[m].armed) rc = ST_NOT_ARMED;
    else mode_state[m].armed = mode_state[m].count = 0;
    pthread_mutex_unlock(&lock);
    return rc;
}
KS_SET(aca, ACA_SET, aca_set)

/* Modules on a mode of the ACA pin (other pins and properties are left to other files). */
static uint32_t aca_iap(void *ks, const ks_property *prop, uint32_t prop_size, void *data,
                        uint32_t data_size, uint32_t *returned)
{
    const ksp_pin_mode *m = (const ksp_pin_mode *)prop;
    if (prop_size < sizeof(*m) || m->Pin.PinId != ACA_PIN || prop->Id != 1) return KS_STATUS_NOT_FOUND;
    struct { uint32_t Size, Count; stub_guid Id; } list = { sizeof(list), 1, module_id };
    if (mode_index(&m->Mode) < 0) list.Size = 8, list.Count = 0;
    return answer(&list, list.Size, data, data_size, returned);
}
KS_SET(aca_iap, IAP_SET, aca_iap)

static uint32_t aca_ioctl_set(uint32_t id, const void *blob, uint64_t size)
{
    uint32_t rc = 0, count;
    pthread_mutex_lock(&lock);
    if (id == 1) {          /* mode GUID, then the arming blob: UInt32 n, n sound GUIDs */
        int m = size >= sizeof(stub_guid) + 4 ? mode_index(blob) : -1;
        if (m >= 0) memcpy(&count, (const uint8_t *)blob + 16, 4);
        if (m < 0 || !mode_state[m].armed || count > MAX_SOUNDS || size < 20 + count * sizeof(stub_guid)) rc = 1;
        else {
            mode_state[m].count = count;
            memcpy(mode_state[m].sounds, (const uint8_t *)blob + 20, count * sizeof(stub_guid));
        }
    } else if (id == 2 && size >= 8) {
        uint64_t h;
        memcpy(&h, blob, 8);
        event = (void *)(uintptr_t)h;
    } else if (id == 3)
        event = NULL;
    else
        rc = id == 2 ? 1 : IOCTL_NOT_SERVED;
    pthread_mutex_unlock(&lock);
    return rc;
}

/* 4: the oldest record; a smaller buffer gets its header and ERROR_MORE_DATA. */
static uint32_t aca_ioctl_get(uint32_t id, void *blob, uint64_t *size)
{
    if (id != 4) return IOCTL_NOT_SERVED;
    uint32_t rc = 0;
    pthread_mutex_lock(&lock);
    if (!nrecords) rc = ERROR_NO_MORE_ITEMS, *size = 0;
    else if (*size < sizeof(record)) {
        *size = *size < 17 ? *size : 17;
        memcpy(blob, &records[0], *size);
        rc = ERROR_MORE_DATA;
    } else {
        memcpy(blob, &records[0], sizeof(record));
        *size = sizeof(record);
        memmove(records, records + 1, --nrecords * sizeof(record));
    }
    pthread_mutex_unlock(&lock);
    return rc;
}
IOCTL_FEATURE(aca, ACA_FEATURE, aca_ioctl_get, aca_ioctl_set)

/* aca_detect <sound GUID> [confidence]: the mode armed for the sound detects it. */
static void aca_detect(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid sound;
    char text[37];
    struct timespec ts;
    if (argc < 2 || argc > 3 || stub_parse_guid(argv[1], &sound)) {
        snprintf(reply, cap, "ERR usage: aca_detect <sound GUID> [confidence]");
        return;
    }
    uint32_t confidence = argc > 2 ? (uint32_t)strtoul(argv[2], NULL, 0) : 90;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    uint64_t pc = (uint64_t)ts.tv_sec * 10000000u + ts.tv_nsec / 100;   /* 100 ns units */
    stub_format_guid(&sound, text);
    pthread_mutex_lock(&lock);
    int m = -1;
    for (int i = 0; i < ACA_MODES && m < 0; i++)
        for (int j = 0; j < mode_state[i].count; j++)
            if (mode_state[i].armed && same(&mode_state[i].sounds[j], &sound)) m = i;
    if (m < 0)
        snprintf(reply, cap, "OK %s is not armed: nothing detected", text);
    else if (nrecords == MAX_RECORDS)
        snprintf(reply, cap, "ERR notification queue full");
    else {
        records[nrecords++] = (record){ NOTIFICATION_ACA, pc, sizeof(record) - 17, modes[m], ++event_id, module_id,
                                        sizeof(fw_detection), { sound, pc - 10000000u, pc, confidence } };
        int notified = event && stub_mono_event_set(event);
        snprintf(reply, cap, "OK %s detected in mode %d (confidence %u), event %u, %s", text, m, confidence,
                 event_id, notified ? "notified" : "no event registered");
    }
    pthread_mutex_unlock(&lock);
}
DEVICE_CMD(aca_detect, aca_detect)
