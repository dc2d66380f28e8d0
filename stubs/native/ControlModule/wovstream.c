/* Stand-in for the WoV listener of ControlModule.dll and the DSP driver's WoV notification queue:
   the driver's detection stream (created, opened, started by the service), its audio buffer, and
   the notifications it queues (read through the IOCTL big parameter FEATURE_WOV / 15, announced on
   the listener's wait handle). The person running it raises a detection with the device command
     wov_detect <assistant guid> <audio file> [key phrase id]
   The file is the audio from the onset on, as the stream's multiplexed frames (raw bytes): the
   first half comes with the detection (onset: the first quarter, key phrase: the second), the rest
   follows as one stream-data notification, read into the buffer by LRead. */
#include "device.h"
#include "ioctl.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define BUFFER_SIZE (1u << 20)       /* the driver's stream buffer */
#define MAX_NOTIFICATIONS 64
#define HEADER 17                     /* type, performance counter, data size */
#define MORE_DATA 234                 /* ERROR_MORE_DATA */
#define NO_MORE_ITEMS 259             /* ERROR_NO_MORE_ITEMS */

typedef struct {                      /* DataTypes.StreamingSession.DetectionData */
    uint16_t kp_id;
    int16_t kp_score, sv_score;
    uint32_t kp_begin, kp_begin_frames, kp_end, kp_end_frames;
    uint32_t onset_begin, onset_begin_frames, onset_end, onset_end_frames;
    int32_t onset_discontinuous, discontinuity;
} detection_data;

typedef struct {                      /* DataTypes.BufferMetadata */
    uint32_t start, length, kp_begin, kp_end, size;
    uint8_t *buffer;
    uint64_t write_position;
} buffer_metadata;

struct listener { void *event; };

extern uint16_t wov_stream_container;   /* wov.c: container bits of the loaded pipeline */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct listener *active;       /* the listener the driver signals */
static int created, opened;
static uint32_t channels = 1;
static uint8_t buffer[BUFFER_SIZE];
static uint64_t write_position;
static uint8_t *following;            /* audio announced, not yet read into the buffer */
static size_t following_size;
static detection_data detection;
static struct { uint8_t data[HEADER + 56]; size_t size; } queue[MAX_NOTIFICATIONS];
static int queued;

void *CreateLpalListenerInstance(void)
{
    struct listener *l = calloc(1, sizeof *l);
    pthread_mutex_lock(&lock);
    if (l) active = l;
    pthread_mutex_unlock(&lock);
    return l;
}

void DisposeLpalListener(struct listener *l)
{
    pthread_mutex_lock(&lock);
    if (active == l) active = NULL;
    pthread_mutex_unlock(&lock);
    free(l);
}

void LCloseAllSessions(struct listener *l) {}

void *LWaitHandle(struct listener *l, uint32_t pid)
{
    if (!l->event) l->event = stub_mono_event_create();
    return l->event;
}

/* Caller holds lock: the stream's audio and notifications go. */
static void clear_stream(void)
{
    free(following);
    following = NULL;
    following_size = 0;
    write_position = 0;
    queued = 0;
    memset(&detection, 0, sizeof detection);
}

void LCreateStream(struct listener *l, uint32_t pid, const uint16_t *pp_memory, const uint16_t *raw_memory,
                   uint32_t channel_count, uint32_t speech_mode, int32_t preprocessing)
{
    pthread_mutex_lock(&lock);
    clear_stream();
    channels = channel_count ? channel_count : 1;
    created = 1;
    opened = 0;
    pthread_mutex_unlock(&lock);
}

void LDestroyStream(struct listener *l, uint32_t pid)
{
    pthread_mutex_lock(&lock);
    clear_stream();
    created = opened = 0;
    pthread_mutex_unlock(&lock);
}

void LStart(struct listener *l, uint32_t pid) {}
void LStop(struct listener *l, uint32_t pid) {}
void LCfg(struct listener *l, int32_t stop_on_wup, uint32_t sensitivity, const uint16_t *blob, const uint16_t *reserved) {}

void LOpenStream(struct listener *l, uint32_t pid)
{
    pthread_mutex_lock(&lock);
    opened = created;
    pthread_mutex_unlock(&lock);
}

/* Reads the audio the driver announced into the stream buffer. */
void LRead(struct listener *l, uint32_t pid, double *performance)
{
    pthread_mutex_lock(&lock);
    if (opened && following) {
        memcpy(buffer + write_position, following, following_size);
        write_position += following_size;
        free(following);
        following = NULL;
        following_size = 0;
    }
    *performance = 0;
    pthread_mutex_unlock(&lock);
}

void LGetBufferMetadata(struct listener *l, uint32_t pid, buffer_metadata *m)
{
    pthread_mutex_lock(&lock);
    *m = (buffer_metadata){ 0, (uint32_t)write_position, detection.kp_begin, detection.kp_end, BUFFER_SIZE, buffer, write_position };
    pthread_mutex_unlock(&lock);
}

void LGetDetectionData(struct listener *l, uint32_t pid, detection_data *d)
{
    pthread_mutex_lock(&lock);
    *d = detection;
    pthread_mutex_unlock(&lock);
}

/* Big parameter 15 of FEATURE_WOV: the oldest notification; the others stay with ioctl.c. */
static uint32_t wov_get_big(uint32_t id, void *blob, uint64_t *size)
{
    uint8_t *out = blob;
    uint32_t rc = 0;
    if (id != 15) return IOCTL_NOT_SERVED;
    pthread_mutex_lock(&lock);
    if (!queued) {
        *size = 0;
        rc = NO_MORE_ITEMS;
    } else if (*size < queue[0].size) {
        memcpy(out, queue[0].data, *size < HEADER ? *size : HEADER);
        rc = MORE_DATA;
    } else {
        memcpy(out, queue[0].data, queue[0].size);
        *size = queue[0].size;
        memmove(queue, queue + 1, --queued * sizeof queue[0]);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

static uint32_t wov_set_big(uint32_t id, const void *blob, uint64_t size) { return IOCTL_NOT_SERVED; }
IOCTL_FEATURE(wov, 0x10000, wov_get_big, wov_set_big)

static void put(uint8_t *p, uint64_t v, int n) { for (int i = 0; i < n; i++) p[i] = (uint8_t)(v >> (8 * i)); }

/* Caller holds lock: queues a notification (header + data). */
static int notify(uint8_t type, const uint8_t *data, size_t size)
{
    struct timespec t;
    if (queued == MAX_NOTIFICATIONS) return -1;
    clock_gettime(CLOCK_MONOTONIC, &t);
    uint8_t *p = queue[queued].data;
    p[0] = type;
    put(p + 1, (uint64_t)t.tv_sec * 10000000 + t.tv_nsec / 100, 8);
    put(p + 9, size, 8);
    memcpy(p + HEADER, data, size);
    queue[queued++].size = HEADER + size;
    return 0;
}

/* wov_detect <assistant guid> <audio file> [key phrase id] */
static void wov_detect(int argc, char **argv, char *reply, size_t cap)
{
    stub_guid assistant;
    if (argc < 3 || stub_parse_guid(argv[1], &assistant)) {
        snprintf(reply, cap, "ERR usage: wov_detect <assistant guid> <audio file> [key phrase id]");
        return;
    }
    FILE *f = fopen(argv[2], "rb");
    uint8_t *audio = malloc(BUFFER_SIZE + 1);
    size_t n = f && audio ? fread(audio, 1, BUFFER_SIZE + 1, f) : 0;
    if (f) fclose(f);
    pthread_mutex_lock(&lock);
    uint32_t frame = channels * (wov_stream_container / 8u ? wov_stream_container / 8u : 1), frames = (uint32_t)(n / frame);
    if (!f || !created || n > BUFFER_SIZE || frames < 4 || queued + 2 > MAX_NOTIFICATIONS || !active || !active->event) {
        pthread_mutex_unlock(&lock);
        snprintf(reply, cap, "ERR %s", !f ? "cannot read the audio file" : !created ? "no WoV stream (no client created one)"
                 : n > BUFFER_SIZE ? "audio file larger than the stream buffer" : frames < 4 ? "audio file shorter than 4 frames"
                 : "notification queue full or no listener");
        free(audio);
        return;
    }
    clear_stream();
    uint32_t onset_end = frames / 4, kp_end = frames / 2;
    detection = (detection_data){ (uint16_t)(argc > 3 ? strtoul(argv[3], NULL, 0) : 0), 0, 0,
                                  onset_end * frame, onset_end, kp_end * frame, kp_end,
                                  0, 0, onset_end * frame, onset_end, 0, 0 };
    write_position = (uint64_t)kp_end * frame;
    memcpy(buffer, audio, write_position);
    following_size = n - write_position;
    following = malloc(following_size);
    memcpy(following, audio + write_position, following_size);

    uint8_t kpd[56] = {0}, data_ready[16] = {0};
    put(kpd + 0, 0, 8);                                   /* onset buffer start */
    put(kpd + 8, detection.kp_begin, 8);                   /* key phrase start */
    put(kpd + 16, detection.kp_end, 8);                    /* command start */
    put(kpd + 28, detection.kp_id, 2);                     /* key phrase id */
    memcpy(kpd + 40, &assistant, sizeof assistant);        /* the assistant (Guid byte order) */
    notify(1, kpd, sizeof kpd);
    put(data_ready, n, 8);                                 /* write position after the rest */
    notify(2, data_ready, sizeof data_ready);
    stub_mono_event_set(active->event);
    pthread_mutex_unlock(&lock);
    snprintf(reply, cap, "OK detection for %s: %zu bytes, %llu with the detection, %zu following", argv[1], n,
             (unsigned long long)(n - following_size), following_size);
    free(audio);
}
DEVICE_CMD(wov_detect, wov_detect)
