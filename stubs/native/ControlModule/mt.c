/* Stand-in for the meeting transcription parts of ControlModule.dll: the native logger handed to
   the ASR/diarization/SID modules (CreateAsLogger/DeleteAsLogger) and the diarization event
   handler (Create/DeleteDiarizationModuleEventHandler), which holds the service's result callback.
   The diarization stand-in (stubs/native/Diarization) calls the callback through the handle's
   first field. */
#include "stub.h"
#include <stdlib.h>

typedef struct { uint32_t mask; } as_logger;
typedef struct { void (*on_result)(); } diarization_event_handler;

void *CreateAsLogger(uint32_t mask)
{
    as_logger *l = malloc(sizeof *l);
    if (l) l->mask = mask;
    return l;
}

void DeleteAsLogger(void *handle) { free(handle); }

void *CreateDiarizationModuleEventHandler(void (*on_result)())
{
    diarization_event_handler *h = malloc(sizeof *h);
    if (h) h->on_result = on_result;
    return h;
}

void DeleteDiarizationModuleEventHandler(void *handle) { free(handle); }
