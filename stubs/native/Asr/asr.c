/* Stand-in for the speech recognition library that the service loads by the TranscriptionDllPath
   setting. Each AsrPushData (float32 or int16 mono samples) is recognized at once: the callback
   gets a text naming the segment's length, duration and peak level, the speaker id, and the first
   and last 10 ms frame of the segment. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>

typedef struct { int32_t data_type, sampling_rate, channels; } mt_audio_format; /* 0 float32, 1 int16 */
typedef void (*asr_result_callback)(const char *utterance, uint32_t speaker_id, uint64_t first_frame, uint64_t last_frame);

typedef struct { mt_audio_format format; asr_result_callback callback; } asr_module;

int AsrInitializeModule(asr_module **module, mt_audio_format format, void *logger)
{
    (void)logger;
    if (!module || *module || format.sampling_rate < 100 || format.channels <= 0) return 1;
    asr_module *m = calloc(1, sizeof *m);
    if (!m) return 1;
    m->format = format;
    *module = m;
    return 0;
}

int AsrReleaseModule(asr_module **module)
{
    if (!module || !*module) return 1;
    free(*module);
    *module = NULL;
    return 0;
}

int AsrSetCallback(asr_module *m, asr_result_callback callback)
{
    if (!m || !callback) return 1;
    m->callback = callback;
    return 0;
}

int AsrPushData(asr_module *m, const void *buffer, uint32_t n_samples, uint32_t speaker_id, uint64_t first_frame)
{
    if (!m || !buffer || !n_samples) return 1;
    if (!m->callback) return 2; /* not ready */
    float peak = 0;
    for (uint32_t i = 0; i < n_samples; i++) {
        float s = m->format.data_type == 0 ? ((const float *)buffer)[i] : ((const int16_t *)buffer)[i] / 32768.0f;
        if (s < 0) s = -s;
        if (s > peak) peak = s;
    }
    uint32_t ms = (uint32_t)((uint64_t)n_samples * 1000 / m->format.sampling_rate);
    uint64_t frames = (uint64_t)n_samples * 100 / m->format.sampling_rate;
    char text[128];
    snprintf(text, sizeof text, "%u samples, %u ms, peak %.2f", n_samples, ms, peak);
    m->callback(text, speaker_id, first_frame, first_frame + frames);
    return 0;
}

int AsrFlush(asr_module *m) { return m ? 0 : 1; } /* results are never held back */

const char *GetAsrModuleBuildVersion(void) { return "asr stand-in"; }

void GetAsrModuleApiVersion(uint32_t *major, uint32_t *minor) { *major = 1; *minor = 0; }
