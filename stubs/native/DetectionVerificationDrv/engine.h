/* Stand-in helper (not a real library): the functions a detector engine library exports to the
   detection verification stand-in, which loads it from the path the registry names. */
#ifndef ENGINE_H
#define ENGINE_H
#include <stdint.h>

#define ENGINE_PAYLOAD_MAX 1024   /* DetectorConstants.MaxEnginePayloadSize */
enum { NEED_MORE_DATA, DETECTION_REJECTED, DETECTION_CONFIRMED };   /* DetEngineStatusCode */

/* Calrino_Detector_Engine_Status */
typedef struct __attribute__((packed)) {
    uint32_t code, size;
    uint8_t payload[ENGINE_PAYLOAD_MAX];
} engine_status;

/* One packet of 16-bit PCM (frames x channels samples at rate); fills status, returns 0. */
typedef uint32_t (*engine_process_fn)(const int16_t *pcm, uint32_t frames, uint32_t channels, uint32_t rate, engine_status *status);
/* Parameter id of the engine: value bytes in/out; return 0, or non-zero for an unknown id. */
typedef uint32_t (*engine_set_fn)(uint32_t id, const uint8_t *value, uint32_t size);
typedef uint32_t (*engine_get_fn)(uint32_t id, uint8_t *value, uint32_t cap, uint32_t *size);
/* Forget the audio seen so far (the detector was armed anew or the stream restarted). */
typedef void (*engine_reset_fn)(void);

#endif
