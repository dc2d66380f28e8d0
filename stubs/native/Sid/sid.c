/* Stand-in for the speaker identification library that the service loads by the SidDllPath
   setting. Its configuration (the SidConfigPath file) lists the enrolled speakers, one GUID per
   line. A silent segment (RMS below 0.01) is not recognized; otherwise the louder the segment, the
   later the enrolled speaker: index = min(n-1, floor(RMS * 2n)). */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

#define SID_MAX_SPEAKERS 16
typedef struct { int32_t audio_sample_rate; } sid_caps;
typedef struct { const uint8_t *data; uint32_t size; } sid_view;
typedef struct { int32_t recognized; stub_guid speaker; } sid_result;
typedef struct { int n; stub_guid speakers[SID_MAX_SPEAKERS]; } sid_engine;

const char *SpeakerIdentificationGetVendorId(void) { return "stand-in"; }
const char *SpeakerIdentificationGetBuildVersion(void) { return "sid stand-in"; }
void GetSpeakerIdentificationApiVersion(uint32_t *major, uint32_t *minor) { *major = 1; *minor = 0; }
int32_t SpeakerIdentificationAudioSupported(sid_caps caps) { return caps.audio_sample_rate >= 8000; }

int SpeakerIdentificationAllocateEngine(sid_caps *caps, sid_view *config, void *logger, sid_engine **instance)
{
    (void)logger;
    if (!caps || !SpeakerIdentificationAudioSupported(*caps) || !config || !instance) return 1;
    sid_engine *e = calloc(1, sizeof *e);
    char *text = calloc(1, config->size + 1);
    if (!e || !text) { free(e); free(text); return 1; }
    memcpy(text, config->data, config->size);
    char *save = NULL;
    for (char *line = strtok_r(text, "\r\n", &save); line && e->n < SID_MAX_SPEAKERS; line = strtok_r(NULL, "\r\n", &save))
        if (stub_parse_guid(line, &e->speakers[e->n]) == 0) e->n++;
    free(text);
    if (!e->n) { free(e); return 1; }
    *instance = e;
    return 0;
}

int SpeakerIdentificationReleaseEngine(sid_engine **instance)
{
    if (!instance || !*instance) return 1;
    free(*instance);
    *instance = NULL;
    return 0;
}

int SpeakerIdentificationIdentify(sid_engine *e, sid_view *audio, sid_result *result)
{
    if (!e || !audio || !audio->data || !result) return 1;
    uint32_t n = audio->size / sizeof(float);
    const float *s = (const float *)audio->data;
    double sum = 0;
    for (uint32_t i = 0; i < n; i++) sum += s[i] * s[i];
    double ms = n ? sum / n : 0; /* mean square: RMS^2 */
    memset(result, 0, sizeof *result);
    if (ms < 0.01 * 0.01) return 0;
    int idx = 0;
    while (idx + 1 < e->n && ms >= (idx + 1.0) * (idx + 1.0) / (4.0 * e->n * e->n)) idx++;
    result->recognized = 1;
    result->speaker = e->speakers[idx];
    return 0;
}
