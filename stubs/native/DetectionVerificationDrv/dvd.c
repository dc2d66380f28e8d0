/* Stand-in for DetectionVerificationDrv.dll, the detection verification library: it loads the
   detector engine of each configured detector (its library path from the registry), feeds every
   audio packet it is asked to verify to the armed engines, and says what they found: the first
   engine reporting a result names its detector in the status, otherwise the status needs more
   data. Parameter 0 of the library's own module id lists the loaded detectors; other parameters
   go to the detector's engine. */
#define _GNU_SOURCE
#include "engine.h"
#include "stub.h"
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <string.h>

#define OK 0u
#define UNSUCCESSFUL 0xC0000001u
#define MAX_ENGINES 16

typedef struct __attribute__((packed)) { uint32_t count, timeout; } init_header;
typedef struct __attribute__((packed)) { const char *path; stub_guid id; } engine_info;
typedef struct __attribute__((packed)) {
    uint16_t tag, channels; uint32_t rate, bytes_per_sec; uint16_t block_align, bits, extra;
    uint16_t samples; uint32_t channel_mask; stub_guid sub_format; uint16_t reference_channels;
} stream_info;
typedef struct __attribute__((packed)) { stub_guid id; uint32_t arm; } arm_config;
typedef struct __attribute__((packed)) { uint32_t version; stub_guid module; uint32_t id; } param_info;
typedef struct __attribute__((packed)) { stub_guid id; engine_status status; } detector_status;

static const stub_guid dvd_id = { 0xFC7C335A, 0x1EA8, 0x4132, { 0x98, 0x0B, 0x5C, 0x9C, 0x0C, 0x13, 0x13, 0x96 } };

static struct {
    stub_guid id;
    void *lib;
    int armed;
    engine_process_fn process;
    engine_set_fn set;
    engine_get_fn get;
    engine_reset_fn reset;
} engines[MAX_ENGINES];
static int nengines;
static stream_info format;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int find(stub_guid id)
{
    for (int i = 0; i < nengines; i++)
        if (!memcmp(&engines[i].id, &id, sizeof id)) return i;
    return -1;
}

void Cleanup(void)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nengines; i++) dlclose(engines[i].lib);
    nengines = 0;
    pthread_mutex_unlock(&lock);
}

void InitializeWithConfig(init_header header, const engine_info *info)
{
    Cleanup();
    pthread_mutex_lock(&lock);
    for (uint32_t i = 0; i < header.count && nengines < MAX_ENGINES; i++) {
        void *lib = dlopen(info[i].path, RTLD_NOW | RTLD_LOCAL);
        engine_process_fn process = lib ? (engine_process_fn)dlsym(lib, "EngineProcess") : NULL;
        if (!process) {
            fprintf(stderr, "DetectionVerificationDrv stand-in: no detector engine in %s\n", info[i].path);
            if (lib) dlclose(lib);
            continue;
        }
        engines[nengines].id = info[i].id;
        engines[nengines].lib = lib;
        engines[nengines].armed = 0;
        engines[nengines].process = process;
        engines[nengines].set = (engine_set_fn)dlsym(lib, "EngineSetParameter");
        engines[nengines].get = (engine_get_fn)dlsym(lib, "EngineGetParameter");
        engines[nengines++].reset = (engine_reset_fn)dlsym(lib, "EngineReset");
    }
    pthread_mutex_unlock(&lock);
}

/* Only 16-bit PCM is verified. */
uint32_t SetStreamFormat(stream_info info, uint32_t size)
{
    if (size < sizeof info || info.bits != 16 || !info.channels || !info.rate) return UNSUCCESSFUL;
    pthread_mutex_lock(&lock);
    format = info;
    pthread_mutex_unlock(&lock);
    return OK;
}

uint32_t SetArmed(arm_config config, uint32_t size)
{
    pthread_mutex_lock(&lock);
    int i = size >= sizeof config ? find(config.id) : -1;
    if (i >= 0) {
        if (config.arm && !engines[i].armed && engines[i].reset) engines[i].reset();
        engines[i].armed = config.arm != 0;
    }
    pthread_mutex_unlock(&lock);
    return i >= 0 ? OK : UNSUCCESSFUL;
}

uint32_t Verify(const int16_t *buffer, uint32_t size, detector_status *out, uint32_t out_size, uint32_t *returned)
{
    if (out_size < sizeof *out || !format.block_align) return UNSUCCESSFUL;
    memset(out, 0, sizeof *out);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nengines; i++) {
        if (!engines[i].armed) continue;
        engine_status status = { 0 };
        if (engines[i].process(buffer, size / format.block_align, format.channels, format.rate, &status)) continue;
        if (status.code != NEED_MORE_DATA && out->status.code == NEED_MORE_DATA) {
            out->id = engines[i].id;
            out->status = status;
        }
    }
    pthread_mutex_unlock(&lock);
    *returned = sizeof *out;
    return OK;
}

void Reset(void)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nengines; i++)
        if (engines[i].reset) engines[i].reset();
    pthread_mutex_unlock(&lock);
}

/* Parameter info, value size, value (Calrino_DV_Set_Parameter). */
uint32_t SetParameter(const uint8_t *buffer, uint32_t size)
{
    param_info info;
    uint32_t value_size;
    if (size < sizeof info + 4) return UNSUCCESSFUL;
    memcpy(&info, buffer, sizeof info);
    memcpy(&value_size, buffer + sizeof info, 4);
    if (value_size > size - sizeof info - 4) return UNSUCCESSFUL;
    pthread_mutex_lock(&lock);
    int i = find(info.module);
    uint32_t rc = i >= 0 && engines[i].set ? engines[i].set(info.id, buffer + sizeof info + 4, value_size) : 1;
    pthread_mutex_unlock(&lock);
    return rc ? UNSUCCESSFUL : OK;
}

/* The reply is the value's size, then the value. */
uint32_t GetParameter(param_info info, uint32_t in_size, uint8_t *out, uint32_t out_size, uint32_t *returned)
{
    uint32_t n = 0, rc = 1;
    if (out_size < 4) return UNSUCCESSFUL;
    pthread_mutex_lock(&lock);
    if (!memcmp(&info.module, &dvd_id, sizeof dvd_id) && info.id == 0) {
        for (int i = 0; i < nengines && 4 + n + sizeof(stub_guid) <= out_size; i++, n += sizeof(stub_guid))
            memcpy(out + 4 + n, &engines[i].id, sizeof(stub_guid));
        rc = 0;
    } else {
        int i = find(info.module);
        if (i >= 0 && engines[i].get) rc = engines[i].get(info.id, out + 4, out_size - 4, &n);
    }
    pthread_mutex_unlock(&lock);
    if (rc) return UNSUCCESSFUL;
    memcpy(out, &n, 4);
    *returned = 4 + n;
    return OK;
}
