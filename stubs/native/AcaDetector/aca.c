/* Stand-in for the ACA detector engine library of the detection verification library: it runs
   the scenes and events of its configuration blob (parameter 0, from the ACA2 configuration
   library, ../Aca2Config/aca2config.h) on the audio level. An event begins when a packet reaches
   its level and ends when one falls below it; every half second the scene with the highest level
   the mean level reaches is classified, and a change of scene is reported. The payload is the ACA
   report: header, then one result per scene or event. */
#include "../DetectionVerificationDrv/engine.h"
#include "../Aca2Config/aca2config.h"
#include <string.h>

#define MAX_DETECTORS 32
enum { EVENT_BEGIN = 1, EVENT_END = 3, SCENE_CHANGED = 6 };   /* AcaState */

typedef struct { uint8_t privacy, count, detected, reserved; uint32_t timestamp; } report_header;
typedef struct { uint8_t id[16]; uint8_t state, reserved; int16_t score; } report_result;

static aca_config_entry config[MAX_DETECTORS];
static uint32_t nconfig;
static int active[MAX_DETECTORS], scene = -1;
static double window_power;
static uint32_t window_frames, total_frames;

/* The highest whole dBFS the mean power reaches (one dB is a power factor 1.2589). */
static int level_of(double power)
{
    double full = 32768.0 * 32768.0;
    int level = 0;
    while (level > -100 && power < full) { full /= 1.2589254117941673; level--; }
    return level;
}

static void add(engine_status *status, int i, uint8_t state, int level)
{
    report_header *h = (report_header *)status->payload;
    report_result *r = (report_result *)(status->payload + sizeof *h) + h->count++;
    memcpy(r->id, config[i].id, 16);
    r->state = state;
    r->reserved = 0;
    r->score = level + 100;
}

uint32_t EngineProcess(const int16_t *pcm, uint32_t frames, uint32_t channels, uint32_t rate, engine_status *status)
{
    double sum = 0;
    for (uint32_t i = 0; i < frames * channels; i++) sum += (double)pcm[i] * pcm[i];
    int level = level_of(frames ? sum / (frames * channels) : 0);
    window_power += sum;
    window_frames += frames;
    total_frames += frames;
    memset(status->payload, 0, sizeof(report_header));

    for (uint32_t i = 0; i < nconfig; i++) {
        if (config[i].kind != ACA_KIND_EVENT || active[i] == (level >= config[i].level)) continue;
        active[i] = level >= config[i].level;
        add(status, i, active[i] ? EVENT_BEGIN : EVENT_END, level);
    }
    if (window_frames >= rate / 2) {
        int window_level = level_of(window_power / (window_frames * channels)), best = -1;
        for (uint32_t i = 0; i < nconfig; i++)
            if (config[i].kind == ACA_KIND_SCENE && window_level >= config[i].level && (best < 0 || config[i].level > config[best].level))
                best = i;
        if (best >= 0 && best != scene) add(status, best, SCENE_CHANGED, window_level);
        scene = best;
        window_power = 0;
        window_frames = 0;
    }

    report_header *h = (report_header *)status->payload;
    status->code = h->count ? DETECTION_CONFIRMED : NEED_MORE_DATA;
    status->size = h->count ? sizeof *h + h->count * sizeof(report_result) : 0;
    h->detected = h->count > 0;
    h->timestamp = rate ? (uint32_t)((uint64_t)total_frames * 1000 / rate) : 0;
    return 0;
}

uint32_t EngineSetParameter(uint32_t id, const uint8_t *value, uint32_t size)
{
    uint32_t count;
    if (id != 0 || size < 4) return 1;
    memcpy(&count, value, 4);
    if (count > MAX_DETECTORS || size < 4 + count * sizeof(aca_config_entry)) return 1;
    memcpy(config, value + 4, count * sizeof(aca_config_entry));
    nconfig = count;
    memset(active, 0, sizeof active);
    scene = -1;
    return 0;
}

uint32_t EngineGetParameter(uint32_t id, uint8_t *value, uint32_t cap, uint32_t *size)
{
    uint32_t n = 4 + nconfig * sizeof(aca_config_entry);
    if (id != 0 || cap < n) return 1;
    memcpy(value, &nconfig, 4);
    memcpy(value + 4, config, nconfig * sizeof(aca_config_entry));
    *size = n;
    return 0;
}

void EngineReset(void)
{
    memset(active, 0, sizeof active);
    scene = -1;
    window_power = 0;
    window_frames = total_frames = 0;
}
