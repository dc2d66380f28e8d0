/* Stand-in for the noise level detector (NLD) module of the audio DSP behind ControlModule.dll's
   KsProperty: the NLD property set (arm, disarm) and, on the NLD pin, the audio-processing set
   (module list, event registration, configure parameter, event payload). The person running it
   gives the measured level with the device command `nld_level <dBA>`: the module compares it with
   the configured thresholds, and when it has something to report (a crossed threshold, or any
   level while interval reports are on) keeps the payload and signals the registered event.
   A threshold T with hysteresis H counts as crossed when the level leaves the band T-H..T+H on
   the other side: rising to T+H or above, falling to T-H or below. */
#include "ks.h"
#include "device.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NLD_SET "658FF85C-E7C8-4FC5-A257-E9E578FFFC08"  /* arm / disarm */
#define IAP_SET "BAB2F7BC-9553-4608-9462-B185C928FA52"  /* audio-processing properties */
#define NLD_MODE "C3234DC9-D013-45B1-8733-18BD6519CA1A"
#define NLD_MODULE "4E1FD8F6-840F-4FD9-BA68-B21305DD1651"
#define NLD_PIN 2                     /* endpoints.c: NLDPinId */
#define NLD_ARM 0
#define NLD_DISARM 1
#define IAP_MODULES 1
#define IAP_DETECT 2
#define IAP_STOPDETECT 3
#define IAP_GETPAYLOAD 4
#define IAP_PARAMETER 5
#define NLD_PARAM_CONFIGURE 2
#define NLD_CONFIG_SIGNATURE 0x787658u
#define NLD_MAX_THRESHOLDS 10
#define NOTIFY_THRESHOLD_CROSSING 0x1
#define NOTIFY_WITH_INTERVAL 0x2

#define ST_ALREADY_ARMED 0x800704DFu
#define ST_NOT_ARMED 0x8007056Bu
#define ST_INVALID_REQUEST 0xC0000010u
#define ST_INVALID_PARAMETER 0xC000000Du

typedef struct { ks_property Property; uint32_t PinId, Reserved; } ksp_pin;
typedef struct { ksp_pin Pin; stub_guid Mode; } ksp_pin_mode;
typedef struct { ksp_pin_mode PinMode; stub_guid Module; uint32_t ModuleType; } ksp_iap_module;
typedef struct {
    ksp_pin_mode PinMode; stub_guid Module; uint32_t ModuleType, ParameterId; int32_t NonVolatile;
} ksp_iap_parameter;

#pragma pack(push, 1)
typedef struct { uint16_t threshold_mBA, histeresis_mBA; } nld_threshold;
typedef struct {
    uint16_t notificationMask, thresholdMinInterval;
    uint32_t interval;
    uint16_t thresholdsCount;
    nld_threshold thresholds[NLD_MAX_THRESHOLDS];
    uint16_t measurePeriod_ms;
} nld_config_blob;
typedef struct { uint32_t signature, configSize; nld_config_blob blob; } nld_config;
typedef struct { stub_guid ModuleId; uint32_t DataSize; } iap_payload_header;
typedef struct {
    uint64_t timestamp_us;
    uint32_t sequenceNumber;
    uint8_t reserved[100];
    uint32_t version;
    uint16_t notificationMask, currentNoiseLevel_mBA, crossedNoiseThreshold_mBA;
} nld_payload;
typedef struct { iap_payload_header header; nld_payload payload; } nld_notification;
#pragma pack(pop)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static stub_guid mode_id, module_id;
static int armed, configured, have_payload;
static nld_config_blob config;
static int above[NLD_MAX_THRESHOLDS];  /* side of each configured band the level is on */
static void *event;                    /* the registered event handle */
static uint16_t level_mBA;             /* last measured level */
static uint32_t sequence;
static nld_notification latest;

__attribute__((constructor)) static void nld_ids(void)
{
    stub_parse_guid(NLD_MODE, &mode_id);
    stub_parse_guid(NLD_MODULE, &module_id);
}

static int same(const stub_guid *a, const stub_guid *b) { return !memcmp(a, b, sizeof(*a)); }

/* Size query (no buffer): report the size; otherwise the buffer must hold it. */
static uint32_t answer(const void *src, uint32_t size, void *data, uint32_t data_size, uint32_t *returned)
{
    *returned = size;
    if (!data && !data_size) return 0;
    if (data_size < size) return KS_STATUS_BUFFER_TOO_SMALL;
    memcpy(data, src, size);
    return 0;
}

static uint32_t nld_set(void *ks, const ks_property *prop, uint32_t prop_size, void *data,
                        uint32_t data_size, uint32_t *returned)
{
    const ksp_pin_mode *p = (const ksp_pin_mode *)prop;
    if (prop_size >= sizeof(ksp_pin) && p->Pin.PinId != NLD_PIN) return KS_STATUS_NOT_FOUND;   /* e.g. the ACA pin */
    if (prop_size < sizeof(*p) || p->Pin.PinId != NLD_PIN || !(prop->Flags & KSPROPERTY_TYPE_SET) ||
        data_size < sizeof(stub_guid) || !same(data, &mode_id))
        return ST_INVALID_REQUEST;
    uint32_t rc = 0;
    pthread_mutex_lock(&lock);
    if (prop->Id == NLD_ARM && !configured) rc = ST_INVALID_REQUEST;
    else if (prop->Id == NLD_ARM) rc = armed ? ST_ALREADY_ARMED : (armed = 1, 0);
    else if (prop->Id == NLD_DISARM) rc = !armed ? ST_NOT_ARMED : (armed = 0, 0);
    else rc = KS_STATUS_NOT_FOUND;
    pthread_mutex_unlock(&lock);
    return rc;
}
KS_SET(nld, NLD_SET, nld_set)

static uint32_t configure(const ksp_iap_parameter *p, const uint8_t *data, uint32_t data_size)
{
    nld_config c;
    uint32_t size;
    if (p->ParameterId != NLD_PARAM_CONFIGURE || data_size < 4) return ST_INVALID_PARAMETER;
    memcpy(&size, data, 4);
    if (size != data_size - 4 || size != sizeof(c)) return ST_INVALID_PARAMETER;
    memcpy(&c, data + 4, sizeof(c));
    if (c.signature != NLD_CONFIG_SIGNATURE || c.configSize != sizeof(c.blob) ||
        c.blob.thresholdsCount > NLD_MAX_THRESHOLDS)
        return ST_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    config = c.blob;
    configured = 1;
    for (int i = 0; i < config.thresholdsCount; i++)
        above[i] = level_mBA >= config.thresholds[i].threshold_mBA;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Audio-processing set, NLD pin only (other pins are left to other files serving this set). */
static uint32_t iap_set(void *ks, const ks_property *prop, uint32_t prop_size, void *data,
                        uint32_t data_size, uint32_t *returned)
{
    const ksp_iap_module *m = (const ksp_iap_module *)prop;
    if (prop_size < sizeof(ksp_pin_mode) || m->PinMode.Pin.PinId != NLD_PIN) return KS_STATUS_NOT_FOUND;
    if (prop->Id == IAP_MODULES) {
        struct { uint32_t Size, Count; stub_guid Id; } list = { sizeof(list), 1, module_id };
        if (!same(&m->PinMode.Mode, &mode_id)) list.Size = 8, list.Count = 0;
        return answer(&list, list.Size, data, data_size, returned);
    }
    if (prop_size < sizeof(*m) || !same(&m->PinMode.Mode, &mode_id) || !same(&m->Module, &module_id))
        return ST_INVALID_REQUEST;
    if (prop->Id == IAP_PARAMETER)
        return prop_size < sizeof(ksp_iap_parameter) ? ST_INVALID_REQUEST
                                                     : configure((const ksp_iap_parameter *)prop, data, data_size);
    uint32_t rc = 0;
    pthread_mutex_lock(&lock);
    if (prop->Id == IAP_GETPAYLOAD)
        rc = have_payload ? answer(&latest, sizeof(latest), data, data_size, returned) : ST_INVALID_REQUEST;
    else if ((prop->Id == IAP_DETECT || prop->Id == IAP_STOPDETECT) && data_size < sizeof(void *))
        rc = ST_INVALID_PARAMETER;
    else if (prop->Id == IAP_DETECT)
        memcpy(&event, data, sizeof(void *));
    else if (prop->Id == IAP_STOPDETECT) {
        void *h;
        memcpy(&h, data, sizeof(h));
        if (h == event) event = NULL;
        else rc = ST_INVALID_PARAMETER;
    } else
        rc = ST_INVALID_REQUEST;
    pthread_mutex_unlock(&lock);
    return rc;
}
KS_SET(nld_iap, IAP_SET, iap_set)

/* nld_level <dBA>: the module's next measurement. */
static void nld_level(int argc, char **argv, char *reply, size_t cap)
{
    char *end;
    double db = argc == 2 ? strtod(argv[1], &end) : -1;
    if (argc != 2 || *end || !(db >= 0 && db <= 655.35)) {
        snprintf(reply, cap, "ERR usage: nld_level <dBA, 0..655.35>");
        return;
    }
    uint16_t level = (uint16_t)(db * 100 + 0.5), crossed = 0, mask = 0;
    int found = 0;
    pthread_mutex_lock(&lock);
    int rising = level > level_mBA;
    for (int i = 0; configured && i < config.thresholdsCount; i++) {
        nld_threshold t = config.thresholds[i];
        int up = !above[i] && level >= t.threshold_mBA + t.histeresis_mBA;
        int down = above[i] && level + t.histeresis_mBA <= t.threshold_mBA;
        if (up || down) above[i] = up;
        /* the furthest threshold passed in the direction of travel is the one reported */
        if ((up && rising) || (down && !rising))
            if (!found || (rising ? t.threshold_mBA > crossed : t.threshold_mBA < crossed))
                crossed = t.threshold_mBA, found = 1;
    }
    level_mBA = level;
    if (found && (config.notificationMask & NOTIFY_THRESHOLD_CROSSING)) mask |= NOTIFY_THRESHOLD_CROSSING;
    if (config.notificationMask & NOTIFY_WITH_INTERVAL) mask |= NOTIFY_WITH_INTERVAL;
    int signal = armed && event && mask;
    if (signal) {
        struct timespec ts;
        clock_gettime(CLOCK_MONOTONIC, &ts);
        memset(&latest, 0, sizeof(latest));
        latest.header = (iap_payload_header){ module_id, sizeof(nld_payload) };
        latest.payload.timestamp_us = (uint64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
        latest.payload.sequenceNumber = ++sequence;
        latest.payload.version = 1;
        latest.payload.notificationMask = mask;
        latest.payload.currentNoiseLevel_mBA = level;
        latest.payload.crossedNoiseThreshold_mBA = crossed;
        have_payload = 1;
        signal = stub_mono_event_set(event);
    }
    pthread_mutex_unlock(&lock);
    if (found)
        snprintf(reply, cap, "OK %u mBA, crossed %u %s, %s", level, crossed, rising ? "rising" : "falling",
                 signal ? "reported" : "not reported");
    else
        snprintf(reply, cap, "OK %u mBA, no threshold crossed, %s", level, signal ? "reported" : "not reported");
}
DEVICE_CMD(nld_level, nld_level)
