/* Stand-in for the wake-on-voice exports of ControlModule.dll: the WoV control of the DSP driver
   (KS status, microphone array, pipeline and stream), the far-field (detection
   verification) client, the pre-processing library client, and the multi-channel WoV
   configuration objects (detection and speaker model configurations, serializer).
   The device is the one integrated array of endpoints.c: 2 microphones + 1 reference channel,
   16-bit samples in 32-bit containers, low power capable. Configuration objects keep what they
   are given and give it back; the serializer packs them into a blob. */
#include "ks.h"
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ARRAY_ID "{0.0.1.00000000}.{7a1f5e2c-0000-4000-8000-00000000a001}"
#define ARRAY_NAME "Microphone Array (Stand-in DSP)"
#define MIC_CHANNELS 2
#define REF_CHANNELS 1

typedef struct { void *Data; uint32_t Size; } memory_region;   /* DataTypes.MemoryRegion */

/* Copy of a memory region the caller keeps; freed with free_region. */
static memory_region copy_region(memory_region m)
{
    memory_region c = { NULL, 0 };
    if (m.Data && m.Size && (c.Data = malloc(m.Size))) {
        memcpy(c.Data, m.Data, m.Size);
        c.Size = m.Size;
    }
    return c;
}

static void free_region(memory_region *m) { free(m->Data); m->Data = NULL; m->Size = 0; }

/* ---- last error (GetEx): none of these calls fails with an exception, so there is no message */
void GetEx(char **message) { *message = NULL; }

/* ---- WoV control ---- */
typedef struct {
    uint16_t DeviceId[256], FriendlyName[256];
    uint8_t IsArrayType, IsIntegratedArray, IsLpCapable;
} endpoint_device_data;                                          /* DataTypes.EndpointDeviceData */

typedef struct { uint16_t usType; int16_t x, y, z, vertical, horizontal; } __attribute__((packed)) mic_coordinates;
typedef struct {
    uint16_t usVersion, usMicArrayType;
    int16_t wVerticalAngleBegin, wVerticalAngleEnd, wHorizontalAngleBegin, wHorizontalAngleEnd;
    uint16_t usFrequencyBandLo, usFrequencyBandHi, usNumberOfMicrophones;
    mic_coordinates KsMicCoord[8];
} __attribute__((packed)) mic_array_geometry;                    /* KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER */

struct wov_control { int pipeline_loaded, stream_state; uint32_t pid; void *config_event; };

void *CreateWoVControlInstance(void) { return calloc(1, sizeof(struct wov_control)); }
void DisposeWoVControl(void *h) { free(h); }

/* The driver's KS control is there while the array is. */
int32_t InitializeKsControl(struct wov_control *h) { return endpoint_is_active(); }
void UnloadKsControl(struct wov_control *h) { h->pipeline_loaded = h->stream_state = 0; }

/* Signalled by the driver when a WoV capable device arrives. */
void *WovConfigWaitHandle(struct wov_control *h)
{
    if (!h->config_event) h->config_event = stub_mono_event_create();
    return h->config_event;
}

int32_t GetKsStatus(struct wov_control *h, int32_t *notifications, int32_t *preprocessing, uint32_t *mics, uint32_t *refs,
                    uint32_t *coordinates, uint16_t *bit_depth, uint16_t *container, endpoint_device_data *device,
                    const uint16_t *queried)
{
    memset(device, 0, sizeof *device);
    *notifications = *preprocessing = 0;
    *mics = *refs = *coordinates = 0;
    *bit_depth = *container = 0;
    if (!endpoint_is_active()) return 0;
    *notifications = 1;
    *preprocessing = 1;
    *mics = MIC_CHANNELS;
    *refs = REF_CHANNELS;
    *coordinates = MIC_CHANNELS;
    *bit_depth = 16;
    *container = 32;
    stub_utf8_to_utf16(ARRAY_ID, device->DeviceId, 256);
    stub_utf8_to_utf16(ARRAY_NAME, device->FriendlyName, 256);
    device->IsArrayType = device->IsIntegratedArray = device->IsLpCapable = 1;
    return 1;
}

/* A linear array of two microphones 4 cm apart, facing the user. */
int32_t GetMicArray(struct wov_control *h, mic_array_geometry *g)
{
    if (!endpoint_is_active()) return 0;
    memset(g, 0, sizeof *g);
    g->usVersion = 0x0100;
    g->usMicArrayType = 0;
    g->wHorizontalAngleBegin = -180;
    g->wHorizontalAngleEnd = 180;
    g->usFrequencyBandLo = 80;
    g->usFrequencyBandHi = 8000;
    g->usNumberOfMicrophones = MIC_CHANNELS;
    for (int i = 0; i < MIC_CHANNELS; i++)
        g->KsMicCoord[i] = (mic_coordinates){ 0, (int16_t)(i ? 20 : -20), 0, 0, 0, 0 };
    return 1;
}

uint16_t wov_stream_container = 32;   /* the loaded pipeline's container bits (wovstream.c) */

void LoadKsPipeline(struct wov_control *h, uint32_t mics, uint32_t refs, uint16_t bit_depth, uint16_t container,
                    uint32_t mode, int32_t preprocessed, uint32_t coordinates, int32_t *uses_pp_dll)
{
    h->pipeline_loaded = 1;
    wov_stream_container = container;
    *uses_pp_dll = 0;
}

void CreateKsStream(struct wov_control *h, uint32_t pid) { h->pid = pid; h->stream_state = 1; }
void StartStream(struct wov_control *h) { h->stream_state = 2; }
void RunStream(struct wov_control *h) { h->stream_state = 3; }
void StopKsStream(struct wov_control *h) { h->stream_state = 0; h->pipeline_loaded = 0; }
void SetHpalConfiguration(struct wov_control *h, void *configuration) {}
void UnloadPpClient(struct wov_control *h) {}
void UnregisterKsEventHandle(struct wov_control *h) {}

/* Client processes run beside the service here, so a client's handle is valid as it is. */
void *DuplicateWupHandle(struct wov_control *h, uint32_t pid, void *handle) { return handle; }

static int is_array(const uint16_t *device_id)
{
    char id[256];
    stub_utf16_to_utf8(device_id, id, sizeof id);
    return !strcmp(id, ARRAY_ID);
}

int32_t IsCaptureDevice(struct wov_control *h, const uint16_t *device_id) { return is_array(device_id); }
int32_t IsLpCapableDevice(struct wov_control *h, const uint16_t *device_id) { return is_array(device_id); }
/* Activating the returned array is the WoV capable device's arrival: the config event is signalled. */
int32_t ActivateDevice(struct wov_control *h, const uint16_t *device_id)
{
    int active = is_array(device_id) && endpoint_is_active();
    if (active && h->config_event) stub_mono_event_set(h->config_event);
    return active;
}
void AddDevice(struct wov_control *h, const uint16_t *device_id) {}

int32_t RemoveDevice(struct wov_control *h, const uint16_t *device_id, int32_t *devices_left)
{
    *devices_left = endpoint_is_active() ? 1 : 0;
    return is_array(device_id);
}

/* ---- far-field (detection verification) client: the verification library is loaded from the
   path the service names; verification asks its WovFarfieldVerify ---- */
struct farfield { void *lib; memory_region wov, reference, pp; };

void *CreateFarfieldDllClientInstance(const uint16_t *dll_name)
{
    char path[1024];
    stub_utf16_to_utf8(dll_name, path, sizeof path);
    void *lib = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    if (!lib) {
        fprintf(stderr, "ControlModule stand-in: %s\n", dlerror());
        return NULL;
    }
    struct farfield *f = calloc(1, sizeof *f);
    if (f) f->lib = lib; else dlclose(lib);
    return f;
}

void DisposeFarfieldClient(struct farfield *f)
{
    if (!f) return;
    free_region(&f->wov);
    free_region(&f->reference);
    free_region(&f->pp);
    dlclose(f->lib);
    free(f);
}

static uint64_t keep(memory_region *m, void *data, uint64_t size)
{
    free_region(m);
    *m = copy_region((memory_region){ data, (uint32_t)size });
    return 0;
}

uint64_t UpdateWovConfiguration(struct farfield *f, void *data, uint64_t size) { return keep(&f->wov, data, size); }
uint64_t UpdateReferenceWovConfiguration(struct farfield *f, void *data, uint64_t size) { return keep(&f->reference, data, size); }
uint64_t UpdatePpConfiguration(struct farfield *f, void *data, uint64_t size) { return keep(&f->pp, data, size); }

/* Writes the verification library's verdict (DvVerifyStatus) into the output buffer. */
uint64_t Verify(struct farfield *f, const void *in, uint64_t in_size, void *out, uint64_t out_size, uint64_t *returned)
{
    int32_t (*verify)(const void *, uint64_t) = (int32_t (*)(const void *, uint64_t))dlsym(f->lib, "WovFarfieldVerify");
    int32_t status[2] = { verify ? verify(in, in_size) : 4 /* StatusOperationFailed */, 0 };
    *returned = out_size < sizeof status ? out_size : sizeof status;
    memcpy(out, status, *returned);
    return verify ? 0 : 1;
}

void Reset(struct farfield *f) {}

/* ---- pre-processing library client: the library is named by path; sizes and configuration.
   Processing mixes the microphone channels of each multiplexed frame down to one (their mean, the
   reference channels left out) in the output's sample size; burst processing is not supported. ---- */
typedef struct { uint16_t tag, channels; uint32_t rate, bytes_per_sec; uint16_t block_align, bits, extra; }
    __attribute__((packed, aligned(2))) wave_format;            /* WaveFormatEx */
typedef struct { int32_t inputs; wave_format in, out; int32_t chunk_10ms; void *geometry; } pp_configuration;
struct pp_client { memory_region config; pp_configuration format; };

void *CreatePpDllClientInstance(const uint16_t *path) { return calloc(1, sizeof(struct pp_client)); }
void DisposePpDllClient(struct pp_client *c) { if (c) free_region(&c->config); free(c); }
int32_t IntelSstPreProcGetSize(struct pp_client *c, void *configuration, int32_t *size) { *size = 0; return 0; }
int32_t IntelSstPreProcInitialize(struct pp_client *c, void **instance, pp_configuration *configuration, void *logger)
{
    c->format = *configuration;
    *instance = c;
    return 0;
}

static int64_t sample(const uint8_t *p, int bytes)
{
    int64_t v = 0;
    for (int i = 0; i < bytes; i++) v |= (int64_t)p[i] << (8 * i);
    return v - ((v >> (8 * bytes - 1)) ? (int64_t)1 << (8 * bytes) : 0);   /* sign */
}

int32_t IntelSstPreProcProcess(struct pp_client *c, struct pp_client *instance, void **input, uint8_t *output)
{
    const wave_format *in = &c->format.in, *out = &c->format.out;
    int in_bytes = in->bits / 8, out_bytes = out->bits / 8, mics = c->format.inputs;
    if (!in_bytes || !out_bytes || mics <= 0 || mics > in->channels) return 2;   /* INTEL_SST_INVALID_PARAMETER */
    const uint8_t *frame = *input;
    uint32_t frames = in->rate * (uint32_t)c->format.chunk_10ms / 100;
    for (uint32_t f = 0; f < frames; f++, frame += in->block_align, output += out_bytes) {
        int64_t sum = 0;
        for (int m = 0; m < mics; m++) sum += sample(frame + m * in_bytes, in_bytes);
        int64_t v = sum / mics;
        v = in_bytes > out_bytes ? v >> (8 * (in_bytes - out_bytes)) : v * ((int64_t)1 << (8 * (out_bytes - in_bytes)));
        for (int i = 0; i < out_bytes; i++) output[i] = (uint8_t)(v >> (8 * i));
    }
    return 0;
}

int32_t IntelSstPreProcBurstProcess(struct pp_client *c, void *instance, void *input, void *output) { return 3; }
int32_t IntelSstPreProcSetConfig(struct pp_client *c, void *instance, void *blob, uint32_t size)
{
    free_region(&c->config);
    c->config = copy_region((memory_region){ blob, size });
    return 0;
}
int32_t IntelSstPreProcGetLatency(struct pp_client *c, void *instance, int32_t *latency) { *latency = 0; return 0; }
int32_t IntelSstPreProcReset(struct pp_client *c, void *instance) { return 0; }
int32_t IntelSstPreProcRelease(struct pp_client *c, void *instance) { return 0; }

/* ---- multi-channel WoV configuration objects ---- */
#define MAX_DETECTIONS 16
#define MAX_SPEAKERS 8

struct speaker_config { memory_region model; uint8_t id; float threshold; };
struct detection_config {
    memory_region model;
    float threshold;
    int32_t start, end;
    struct speaker_config *speakers[MAX_SPEAKERS];
    int nspeakers;
};
struct multichannel_config {
    uint8_t channels, ndetections;
    uint16_t log_level, log_mask;
    int32_t vad;
    memory_region acoustic, ubm;
    struct detection_config *detections[MAX_DETECTIONS];
};

void *CreateWovSpeakerModelConfigInstance(void) { return calloc(1, sizeof(struct speaker_config)); }
void DisposeWovSpeakerModelConfig(struct speaker_config *s) { if (s) free_region(&s->model); free(s); }
void SetSpeakerModel(struct speaker_config *s, memory_region m) { free_region(&s->model); s->model = copy_region(m); }
void SetSpeakerId(struct speaker_config *s, uint8_t id) { s->id = id; }
void SetSpeakerThreshold(struct speaker_config *s, float threshold) { s->threshold = threshold; }
uint8_t GetSpeakerId(struct speaker_config *s) { return s->id; }
float GetSpeakerThreshold(struct speaker_config *s) { return s->threshold; }

/* A configuration takes a copy of a speaker or detection configuration it is given, so each
   native object has one owner (its safe handle). */
static struct speaker_config *copy_speaker(const struct speaker_config *s)
{
    struct speaker_config *c = calloc(1, sizeof *c);
    if (c) { *c = *s; c->model = copy_region(s->model); }
    return c;
}

void *CreateWovDetectionConfigInstance(void) { return calloc(1, sizeof(struct detection_config)); }

void DisposeWovDetectionConfig(struct detection_config *d)
{
    if (!d) return;
    free_region(&d->model);
    for (int i = 0; i < d->nspeakers; i++) DisposeWovSpeakerModelConfig(d->speakers[i]);
    free(d);
}

void SetKeyPhraseModel(struct detection_config *d, memory_region m) { free_region(&d->model); d->model = copy_region(m); }
void SetKeyPhraseThreshold(struct detection_config *d, float threshold) { d->threshold = threshold; }
void SetCompensation(struct detection_config *d, int32_t start, int32_t end) { d->start = start; d->end = end; }
void GetKeyPhraseModel(struct detection_config *d, memory_region *m) { *m = d->model; }
float GetKeyPhraseThreshold(struct detection_config *d) { return d->threshold; }
int32_t GetStartpointCompensationFrames(struct detection_config *d) { return d->start; }
int32_t GetEndpointCompensationFrames(struct detection_config *d) { return d->end; }

void SetSpeakerModelConfig(struct detection_config *d, struct speaker_config *s)
{
    if (d->nspeakers < MAX_SPEAKERS && (d->speakers[d->nspeakers] = copy_speaker(s))) d->nspeakers++;
}

void GetSpeakerModelConfig(struct detection_config *d, uint32_t id, struct speaker_config **s)
{
    *s = id < (uint32_t)d->nspeakers ? copy_speaker(d->speakers[id]) : NULL;
}

static struct detection_config *copy_detection(const struct detection_config *d)
{
    struct detection_config *c = calloc(1, sizeof *c);
    if (!c) return NULL;
    *c = *d;
    c->model = copy_region(d->model);
    for (int i = 0; i < d->nspeakers; i++) c->speakers[i] = copy_speaker(d->speakers[i]);
    return c;
}

void *CreateMultiChannelWovConfigInstance(void) { return calloc(1, sizeof(struct multichannel_config)); }

void DisposeMultiChannelWovConfig(struct multichannel_config *m)
{
    if (!m) return;
    free_region(&m->acoustic);
    free_region(&m->ubm);
    for (int i = 0; i < m->ndetections; i++) DisposeWovDetectionConfig(m->detections[i]);
    free(m);
}

void SetChannelsCount(struct multichannel_config *m, uint8_t channels) { m->channels = channels; }
void SetLogLevel(struct multichannel_config *m, uint16_t level) { m->log_level = level; }
void SetLogComponentMask(struct multichannel_config *m, uint16_t mask) { m->log_mask = mask; }
void SetVadState(struct multichannel_config *m, int32_t vad) { m->vad = vad; }
void SetAcousticModel(struct multichannel_config *m, memory_region r) { free_region(&m->acoustic); m->acoustic = copy_region(r); }
void SetUbm(struct multichannel_config *m, memory_region r) { free_region(&m->ubm); m->ubm = copy_region(r); }
uint8_t GetChannelsCount(struct multichannel_config *m) { return m->channels; }
uint16_t GetLogLevel(struct multichannel_config *m) { return m->log_level; }
uint16_t GetLogComponentMask(struct multichannel_config *m) { return m->log_mask; }
int32_t EnableVad(struct multichannel_config *m) { return m->vad; }
void GetAcousticModel(struct multichannel_config *m, memory_region *r) { *r = m->acoustic; }
void GetUbm(struct multichannel_config *m, memory_region *r) { *r = m->ubm; }
uint8_t GetDetectionConfigCount(struct multichannel_config *m) { return m->ndetections; }

void SetDetectionConfig(struct multichannel_config *m, struct detection_config *d)
{
    if (m->ndetections < MAX_DETECTIONS && (m->detections[m->ndetections] = copy_detection(d))) m->ndetections++;
}

int32_t GetDetectionConfig(struct multichannel_config *m, uint8_t id, struct detection_config **d)
{
    *d = id < m->ndetections ? copy_detection(m->detections[id]) : NULL;
    return *d ? 0 : 1;
}

/* ---- serializer: a configuration as one blob (header, acoustic model, ubm, then per detection
   its threshold and model), the form the second stage takes ---- */
void *CreateSerializerInstance(const uint16_t *dll_path) { return malloc(1); }
void DisposeSerializer(void *s) { free(s); }

static void put(uint8_t **p, const void *data, size_t n) { memcpy(*p, data, n); *p += n; }

int32_t SerializeCfg(void *s, struct multichannel_config *m, uint8_t **data, uint32_t *size)
{
    size_t n = 8 + 4 + m->acoustic.Size + 4 + m->ubm.Size;
    for (int i = 0; i < m->ndetections; i++) n += 8 + m->detections[i]->model.Size;
    uint8_t *blob = malloc(n), *p = blob;
    if (!blob) return 1;
    put(&p, &m->channels, 1); put(&p, &m->ndetections, 1); put(&p, &m->log_level, 2); put(&p, &m->log_mask, 2);
    uint16_t vad = (uint16_t)m->vad; put(&p, &vad, 2);
    put(&p, &m->acoustic.Size, 4); if (m->acoustic.Size) put(&p, m->acoustic.Data, m->acoustic.Size);
    put(&p, &m->ubm.Size, 4); if (m->ubm.Size) put(&p, m->ubm.Data, m->ubm.Size);
    for (int i = 0; i < m->ndetections; i++) {
        put(&p, &m->detections[i]->threshold, 4);
        put(&p, &m->detections[i]->model.Size, 4);
        if (m->detections[i]->model.Size) put(&p, m->detections[i]->model.Data, m->detections[i]->model.Size);
    }
    *data = blob;   /* the caller frees it with Marshal.FreeCoTaskMem (free) */
    *size = (uint32_t)n;
    return 0;
}
