/* Stand-in for the diarization library that the service loads by the DiarizationDllPath setting.
   Each Process call (interleaved 16-bit PCM) becomes one segment: mono float32 samples (channels
   averaged), start/end in 10 ms units counted from the first sample fed, and as speaker and
   channel the loudest input channel. The result goes to the event handler that ControlModule's
   CreateDiarizationModuleEventHandler made (its first field is the callback). */
#include "stub.h"
#include <stdlib.h>

typedef struct { int32_t sampling_rate, channels; } __attribute__((packed)) diarization_parameters;
typedef struct { uint64_t start, end; } segment;
typedef struct {
    int32_t sid_known_speaker; uint32_t speaker_id; segment seg; uint32_t channel_id;
    float *audio; int32_t n_samples;
} diarization_result;
typedef struct { void (*on_result)(diarization_result); } diarization_event_handler;
typedef struct { int32_t data_type, sampling_rate, channels; } mt_audio_format; /* data_type 0: float32 */

typedef struct {
    diarization_parameters params;
    diarization_event_handler *events;
    uint64_t frames_done;
} pipeline;

int DiarizationPipelineInit(pipeline **handle, diarization_parameters params, diarization_event_handler *events, void *logger)
{
    (void)logger;
    if (!handle || !events || params.channels <= 0 || params.sampling_rate < 100) return 1;
    pipeline *p = calloc(1, sizeof *p);
    if (!p) return 1;
    p->params = params;
    p->events = events;
    *handle = p;
    return 0;
}

int Process(pipeline *p, const int16_t *input, int32_t count)
{
    if (!p || !input || count <= 0) return 1;
    int ch = p->params.channels, frames = count / ch;
    float *mono = malloc(sizeof(float) * (frames ? frames : 1));
    double *energy = calloc(ch, sizeof(double));
    if (!mono || !energy) { free(mono); free(energy); return 1; }
    for (int f = 0; f < frames; f++) {
        float sum = 0;
        for (int c = 0; c < ch; c++) {
            float s = input[f * ch + c] / 32768.0f;
            sum += s;
            energy[c] += s * s;
        }
        mono[f] = sum / ch;
    }
    uint32_t loudest = 0;
    for (int c = 1; c < ch; c++) if (energy[c] > energy[loudest]) loudest = c;
    uint64_t per10ms = p->params.sampling_rate / 100;
    diarization_result r = {
        .sid_known_speaker = 0, .speaker_id = loudest, .channel_id = loudest,
        .seg = { p->frames_done / per10ms, (p->frames_done + frames) / per10ms },
        .audio = mono, .n_samples = frames,
    };
    p->frames_done += frames;
    p->events->on_result(r);
    free(mono);
    free(energy);
    return 0;
}

int DiarizationPipelineRelease(pipeline **handle)
{
    if (!handle || !*handle) return 1;
    free(*handle);
    *handle = NULL;
    return 0;
}

void GetDiarizationModuleApiVersion(uint32_t *major, uint32_t *minor) { *major = 1; *minor = 0; }

const char *GetDiarizationModuleBuildVersion(void) { return "diarization stand-in"; }

mt_audio_format GetOutputFormat(pipeline *p)
{
    mt_audio_format f = { 0, p ? p->params.sampling_rate : 0, 1 };
    return f;
}
