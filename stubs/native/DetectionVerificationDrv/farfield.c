/* Stand-in for the far-field detection verification of DetectionVerificationDrv.dll, which the
   far-field client loads by path: a detection is confirmed (TrueWake) when the 16-bit audio after
   it is not silent, i.e. some sample reaches 1/64 of full scale; else FalseWake. */
#include "stub.h"

#define TRUE_WAKE 7
#define FALSE_WAKE 6
#define THRESHOLD (32768 / 64)

__attribute__((visibility("default"))) int32_t WovFarfieldVerify(const void *audio, uint64_t size)
{
    const int16_t *samples = audio;
    for (uint64_t i = 0; samples && i < size / 2; i++)
        if (samples[i] >= THRESHOLD || samples[i] <= -THRESHOLD) return TRUE_WAKE;
    return FALSE_WAKE;
}
