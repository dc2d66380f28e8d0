/* Stand-in for a detector engine library of the detection verification library: it confirms a
   detection when the audio level rises to its threshold (parameter 1: int32 dBFS, default -20),
   once per rise. The payload is the level reached, int32 dBFS. */
#include "../DetectionVerificationDrv/engine.h"
#include <string.h>

static int32_t threshold = -20;
static int above;

uint32_t EngineProcess(const int16_t *pcm, uint32_t frames, uint32_t channels, uint32_t rate, engine_status *status)
{
    double sum = 0, power, full = 32768.0 * 32768.0;
    for (uint32_t i = 0; i < frames * channels; i++) sum += (double)pcm[i] * pcm[i];
    power = frames ? sum / (frames * channels) : 0;
    /* level: the highest whole dBFS the mean power reaches (one dB is a power factor 1.2589). */
    int32_t level = 0;
    while (level > -100 && power < full) { full /= 1.2589254117941673; level--; }
    status->code = NEED_MORE_DATA;
    if (level >= threshold && !above) {
        status->code = DETECTION_CONFIRMED;
        status->size = sizeof level;
        memcpy(status->payload, &level, sizeof level);
    }
    above = level >= threshold;
    return 0;
}

uint32_t EngineSetParameter(uint32_t id, const uint8_t *value, uint32_t size)
{
    if (id != 1 || size != sizeof threshold) return 1;
    memcpy(&threshold, value, size);
    return 0;
}

uint32_t EngineGetParameter(uint32_t id, uint8_t *value, uint32_t cap, uint32_t *size)
{
    if (id != 1 || cap < sizeof threshold) return 1;
    memcpy(value, &threshold, sizeof threshold);
    *size = sizeof threshold;
    return 0;
}

void EngineReset(void)
{
    above = 0;
}
