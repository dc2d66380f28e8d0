/* Stand-in for RpcServer.dll, meeting transcription: the SetMt...Delegate exports and the requests
     MtGetApiVersion                       -> OK <rc> <major> <minor>
     MtInitialize <channels> <rate> <bits> -> OK <rc>   (a PCM WAVEFORMATEX built from the three)
     MtFeed <hex bytes of PCM audio>       -> OK <rc>
     MtGetTranscriptionDataAsync           -> OK <rc> <speaker id> <enrolled speaker guid> <start 10ms> <end 10ms> <accuracy> <text...>
                                              (blocks until a report comes or a cancel)
     MtCancelGetTranscriptionDataAsync     -> OK <rc> */
#include "rpcserver.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} __attribute__((packed)) wave_format_ex;

typedef struct {
    uint32_t speaker_id;
    stub_guid enrolled_speaker_id;
    uint32_t start_10ms, end_10ms;
    char *transcription;
    float accuracy;
} mt_report;

typedef int32_t (*mt_get_api_version_fn)(uint32_t *major, uint32_t *minor);
typedef int32_t (*mt_initialize_fn)(wave_format_ex format);
typedef int32_t (*mt_get_transcription_fn)(mt_report *report);
typedef int32_t (*mt_cancel_fn)(void);
typedef int32_t (*mt_feed_fn)(uint32_t size, void *buffer);

static void *get_api_version_slot, *initialize_slot, *get_transcription_slot, *cancel_slot, *feed_slot;

#define SETTER(name, slot) void name(void *fn) { __atomic_store_n(&slot, fn, __ATOMIC_SEQ_CST); }
SETTER(SetMtGetApiVersionDelegate, get_api_version_slot)
SETTER(SetMtInitializeDelegate, initialize_slot)
SETTER(SetMtGetTranscriptionDataAsyncDelegate, get_transcription_slot)
SETTER(SetMtCancelGetTranscriptionDataAsyncDelegate, cancel_slot)
SETTER(SetMtFeedDelegate, feed_slot)

static void get_api_version(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t major = 0, minor = 0;
    int32_t rc = ((mt_get_api_version_fn)get_api_version_slot)(&major, &minor);
    snprintf(reply, cap, "OK %d %u %u", rc, major, minor);
}
RPC_CALL(MtGetApiVersion, get_api_version_slot, get_api_version)

static void initialize(int argc, char **argv, char *reply, size_t cap)
{
    if (argc != 4) { snprintf(reply, cap, "ERR usage: MtInitialize <channels> <samples per sec> <bits per sample>"); return; }
    wave_format_ex f = { .wFormatTag = 1, .nChannels = (uint16_t)atoi(argv[1]),
                         .nSamplesPerSec = (uint32_t)strtoul(argv[2], NULL, 10), .wBitsPerSample = (uint16_t)atoi(argv[3]) };
    f.nBlockAlign = f.nChannels * f.wBitsPerSample / 8;
    f.nAvgBytesPerSec = f.nSamplesPerSec * f.nBlockAlign;
    snprintf(reply, cap, "OK %d", ((mt_initialize_fn)initialize_slot)(f));
}
RPC_CALL(MtInitialize, initialize_slot, initialize)

static void feed(int argc, char **argv, char *reply, size_t cap)
{
    size_t n = argc == 2 ? strlen(argv[1]) / 2 : 0;
    uint8_t *buf = malloc(n ? n : 1);
    if (!buf || argc != 2 || stub_hex_to_bytes(argv[1], buf, n) < 0) {
        snprintf(reply, cap, "ERR usage: MtFeed <hex bytes of PCM audio>");
        free(buf);
        return;
    }
    snprintf(reply, cap, "OK %d", ((mt_feed_fn)feed_slot)((uint32_t)n, buf));
    free(buf);
}
RPC_CALL(MtFeed, feed_slot, feed)

static void get_transcription(int argc, char **argv, char *reply, size_t cap)
{
    mt_report r;
    char guid[37];
    memset(&r, 0, sizeof r);
    int32_t rc = ((mt_get_transcription_fn)get_transcription_slot)(&r);
    stub_format_guid(&r.enrolled_speaker_id, guid);
    snprintf(reply, cap, "OK %d %u %s %u %u %g %s", rc, r.speaker_id, guid, r.start_10ms, r.end_10ms,
             r.accuracy, r.transcription ? r.transcription : "");
    free(r.transcription); /* allocated by the marshaller (CoTaskMemAlloc) */
}
RPC_CALL(MtGetTranscriptionDataAsync, get_transcription_slot, get_transcription)

static void cancel(int argc, char **argv, char *reply, size_t cap)
{
    snprintf(reply, cap, "OK %d", ((mt_cancel_fn)cancel_slot)());
}
RPC_CALL(MtCancelGetTranscriptionDataAsync, cancel_slot, cancel)
