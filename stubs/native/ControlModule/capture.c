/* Stand-in for ControlModule.dll's capture audio client (the shared-mode capture stream of an
   endpoint): once started, a stream delivers one packet every 10 ms and signals the client's
   event. Packets carry the audio of the file the person running it names with the device command
     capture_play <file.wav>   (16-bit PCM WAV in the stream's rate and channel count)
   which is played once into the running stream (or the next one started); silence otherwise. */
#include "device.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct __attribute__((packed)) {
    uint16_t tag, channels;
    uint32_t rate, bytes_per_sec;
    uint16_t block_align, bits, extra;
} wave_format;

typedef struct {
    wave_format format;
    void *event;
    pthread_t thread;
    int running, ready;
    uint8_t *packet;
    uint32_t frames, flags;
    uint64_t position;
} capture_client;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint8_t *audio;              /* the file's samples still to be played */
static size_t audio_size, audio_pos;
static wave_format audio_format, last_format;

void *CreateCaptureAudioClientInstance(const uint16_t *device_id, int32_t speech, int32_t integrated)
{
    return calloc(1, sizeof(capture_client));
}

int32_t InitializeCaptureStream(capture_client *c, wave_format format, void *event)
{
    if (format.tag != 1 || !format.block_align || !format.rate) return 0;
    pthread_mutex_lock(&lock);
    c->format = last_format = format;
    c->event = event;
    c->frames = format.rate / 100;
    free(c->packet);
    c->packet = calloc(c->frames, format.block_align);
    pthread_mutex_unlock(&lock);
    return c->packet != NULL;
}

int32_t IsCaptureFormatSupported(capture_client *c, uint32_t share_mode, wave_format format, void **closest)
{
    return format.tag == 1 && (format.bits == 16 || format.bits == 32) && format.channels;
}

/* Every 10 ms: the next packet of the file (or silence) once the client released the last one. */
static void *stream_thread(void *arg)
{
    capture_client *c = arg;
    struct timespec tick = { 0, 10 * 1000 * 1000 };
    while (__atomic_load_n(&c->running, __ATOMIC_SEQ_CST)) {
        nanosleep(&tick, NULL);
        pthread_mutex_lock(&lock);
        if (!c->ready) {
            size_t want = (size_t)c->frames * c->format.block_align, n = 0;
            if (audio && !memcmp(&audio_format, &c->format, sizeof audio_format)) {
                n = audio_size - audio_pos < want ? audio_size - audio_pos : want;
                memcpy(c->packet, audio + audio_pos, n);
                audio_pos += n;
                if (audio_pos == audio_size) { free(audio); audio = NULL; }
            }
            memset(c->packet + n, 0, want - n);
            c->flags = n ? 0 : 2;   /* AUDCLNT_BUFFERFLAGS_SILENT */
            c->ready = 1;
        }
        pthread_mutex_unlock(&lock);
        stub_mono_event_set(c->event);
    }
    return NULL;
}

int32_t StartCaptureStream(capture_client *c)
{
    if (!c->packet || c->running) return 0;
    c->running = 1;
    c->ready = 0;
    if (pthread_create(&c->thread, NULL, stream_thread, c)) { c->running = 0; return 0; }
    return 1;
}

int32_t StopCaptureStream(capture_client *c)
{
    if (!c->running) return 0;
    __atomic_store_n(&c->running, 0, __ATOMIC_SEQ_CST);
    pthread_join(c->thread, NULL);
    return 1;
}

int32_t ResetCaptureStream(capture_client *c)
{
    pthread_mutex_lock(&lock);
    c->ready = 0;
    c->position = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t GetNextCapturePacketSize(capture_client *c, uint32_t *frames)
{
    pthread_mutex_lock(&lock);
    *frames = c->ready ? c->frames : 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t GetCaptureBuffer(capture_client *c, void **buffer, uint32_t *frames, uint32_t *flags,
                         uint64_t *device_position, uint64_t *qpc_position)
{
    pthread_mutex_lock(&lock);
    int ok = c->ready;
    if (ok) {
        *buffer = c->packet;
        *frames = c->frames;
        *flags = c->flags;
        *device_position = c->position;
        *qpc_position = c->position * 10000000ull / c->format.rate;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int32_t ReleaseCaptureBuffer(capture_client *c, uint32_t frames)
{
    pthread_mutex_lock(&lock);
    c->ready = 0;
    c->position += frames;
    pthread_mutex_unlock(&lock);
    return 1;
}

void DisposeCaptureAudioClient(capture_client *c)
{
    if (!c) return;
    StopCaptureStream(c);
    free(c->packet);
    free(c);
}

static uint32_t le32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* capture_play <file.wav>: reads the RIFF fmt and data chunks. */
static void capture_play(int argc, char **argv, char *reply, size_t cap)
{
    if (argc != 2) { snprintf(reply, cap, "ERR usage: capture_play <file.wav>"); return; }
    FILE *f = fopen(argv[1], "rb");
    if (!f) { snprintf(reply, cap, "ERR cannot open %s", argv[1]); return; }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    rewind(f);
    uint8_t *file = size > 12 ? malloc(size) : NULL;
    if (!file || fread(file, 1, size, f) != (size_t)size || memcmp(file, "RIFF", 4) || memcmp(file + 8, "WAVE", 4)) {
        fclose(f); free(file);
        snprintf(reply, cap, "ERR %s is not a WAV file", argv[1]);
        return;
    }
    fclose(f);
    wave_format fmt = {0};
    uint8_t *data = NULL;
    uint32_t data_size = 0;
    for (long p = 12; p + 8 <= size; ) {
        uint32_t n = le32(file + p + 4);
        if (!memcmp(file + p, "fmt ", 4) && n >= 16) memcpy(&fmt, file + p + 8, 16);
        if (!memcmp(file + p, "data", 4)) { data = file + p + 8; data_size = n < size - p - 8 ? n : size - p - 8; }
        p += 8 + n + (n & 1);
    }
    if (!data || fmt.tag != 1 || fmt.bits != 16) {
        free(file);
        snprintf(reply, cap, "ERR %s: need 16-bit PCM audio", argv[1]);
        return;
    }
    pthread_mutex_lock(&lock);
    if (last_format.tag && (fmt.rate != last_format.rate || fmt.channels != last_format.channels)) {
        pthread_mutex_unlock(&lock);
        free(file);
        snprintf(reply, cap, "ERR %s: %u Hz %u channel(s), the stream takes %u Hz %u channel(s)", argv[1],
                 fmt.rate, fmt.channels, last_format.rate, last_format.channels);
        return;
    }
    free(audio);
    audio = malloc(data_size);
    memcpy(audio, data, data_size);
    audio_size = data_size;
    audio_pos = 0;
    fmt.bytes_per_sec = fmt.rate * fmt.block_align;
    fmt.extra = 0;
    audio_format = fmt;
    pthread_mutex_unlock(&lock);
    free(file);
    snprintf(reply, cap, "OK %u frames queued", data_size / fmt.block_align);
}
DEVICE_CMD(capture_play, capture_play)
