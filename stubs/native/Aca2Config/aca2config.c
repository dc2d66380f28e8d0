/* Stand-in for the ACA2 configuration library (loaded by the path of the DetConfigDllPath
   setting): it knows the scenes and events of the stand-in ACA detector, their names, and builds
   the software configuration blob for it (level rules per detector, aca2config.h). The stand-in
   DSP has no firmware ACA, so the firmware blob is empty. */
#include "aca2config.h"
#include "stub.h"
#include <stdlib.h>
#include <string.h>

enum { OK, NOT_ENOUGH_MEMORY };
enum { FIRMWARE, SOFTWARE };

static const struct { const char *id, *name; uint8_t kind; int8_t level; } detectors[] = {
    { "0f1e2d3c-4b5a-4968-8776-a5b4c3d2e1f0", "Other", ACA_KIND_SCENE, -100 },
    { "6a1f0c2e-7b3d-4e59-8a61-2c4d5e6f7081", "Noisy", ACA_KIND_SCENE, -30 },
    { "9b2e1d3c-8a4f-4b60-9c72-3d5e6f708192", "LoudSound", ACA_KIND_EVENT, -15 },
    { "ab3f2e4d-9b50-4c71-8d83-4e6f708192a3", "Shout", ACA_KIND_EVENT, -3 },
};
#define COUNT (sizeof detectors / sizeof detectors[0])

typedef struct __attribute__((packed)) { stub_guid id; char name[32]; } name_mapping;   /* GuidToNameMapping */

void GetApiVersion(uint32_t *major, uint32_t *minor) { *major = 1; *minor = 0; }

const char *GetBuildVersion(void) { return "stand-in 1.0"; }

/* Fills out (room for max items, each of item_size bytes) with the detectors of the type. */
static int32_t list(void *out, uint32_t max, uint32_t *size, int32_t type, int names)
{
    uint32_t n = 0;
    for (size_t i = 0; i < COUNT; i++) n += detectors[i].kind == type;
    *size = n;
    if (n > max) return NOT_ENOUGH_MEMORY;
    n = 0;
    for (size_t i = 0; i < COUNT; i++) {
        if (detectors[i].kind != type) continue;
        stub_guid id;
        stub_parse_guid(detectors[i].id, &id);
        if (names) {
            name_mapping *m = (name_mapping *)out + n++;
            memset(m, 0, sizeof *m);
            m->id = id;
            strncpy(m->name, detectors[i].name, sizeof m->name - 1);
        } else
            ((stub_guid *)out)[n++] = id;
    }
    return OK;
}

int32_t GetCapabilities(stub_guid *out, uint32_t max, uint32_t *size, int32_t type) { return list(out, max, size, type, 0); }

int32_t GetDetectorToNameMap(name_mapping *out, uint32_t max, uint32_t *size, int32_t type) { return list(out, max, size, type, 1); }

/* The blob stays owned by the library. */
int32_t BuildConfiguration(int32_t version, void **blob, uint64_t *size)
{
    static uint8_t buffer[4 + COUNT * sizeof(aca_config_entry)];
    *blob = NULL;
    *size = 0;
    if (version != SOFTWARE) return OK;
    uint32_t count = COUNT;
    memcpy(buffer, &count, 4);
    for (size_t i = 0; i < COUNT; i++) {
        aca_config_entry *e = (aca_config_entry *)(buffer + 4) + i;
        stub_guid id;
        stub_parse_guid(detectors[i].id, &id);
        memcpy(e->id, &id, 16);
        e->kind = detectors[i].kind;
        e->level = detectors[i].level;
    }
    *blob = buffer;
    *size = sizeof buffer;
    return OK;
}
