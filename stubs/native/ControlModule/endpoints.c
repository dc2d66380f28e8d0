/* Stand-in for ControlModule.dll's GetEndpoints: the device has one integrated microphone array
   with speech mode, whose wave filter serves the ACA and NLD pins. */
#include "ks.h"
#include <stdlib.h>
#include <string.h>

#define ARRAY_ID "{0.0.1.00000000}.{7a1f5e2c-0000-4000-8000-00000000a001}"
#define ARRAY_NAME "Microphone Array (Stand-in DSP)"

/* Layout of the C# EndpointProxy (src/DataTypes/EndpointProxy.cs). */
typedef struct {
    uint16_t *Id, *FriendlyName;
    void *WaveKsControl;
    uint32_t AcaPinId, NLDPinId;
    int32_t IsIntegratedArray, IsSpeechModeSupported;
} endpoint_proxy;

static int active = 1;
static int wave_control;

int endpoint_is_active(void) { return active; }

static uint16_t *wide(const char *s)
{
    static uint16_t buf[2][128];
    static int n;
    uint16_t *w = buf[n++ % 2];
    stub_utf8_to_utf16(s, w, 128);
    return w;
}

uint32_t GetEndpoints(endpoint_proxy **list, uint32_t *count)
{
    *count = active ? 1 : 0;
    *list = calloc(1, sizeof(endpoint_proxy));
    if (!*list) return 1;
    (*list)[0] = (endpoint_proxy){ wide(ARRAY_ID), wide(ARRAY_NAME), &wave_control, 1, 2, 1, 1 };
    return 0;
}
