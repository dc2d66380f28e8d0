/* Stand-in for ControlModule.dll's GetEndpoints: the device has one integrated microphone array
   with speech mode, whose wave filter serves the ACA and NLD pins. The person running it removes,
   adds or changes the state of the array with the device commands endpoint_remove, endpoint_add
   and endpoint_state <1 active|2 disabled|4 not present|8 unplugged>; the stand-in device
   enumerator (stubs/MMDeviceEnumerator.cs) hears of it through StubRegisterEndpointNotification. */
#include "ks.h"
#include "device.h"
#include <stdlib.h>
#include <stdio.h>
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

enum { ENDPOINT_STATE_CHANGED, ENDPOINT_ADDED, ENDPOINT_REMOVED };
typedef void (*endpoint_notification)(int32_t kind, const uint16_t *device_id, uint32_t state);
static endpoint_notification notify;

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

void StubRegisterEndpointNotification(endpoint_notification callback) { notify = callback; }

static void change(int kind, uint32_t state, char *reply, size_t cap)
{
    active = state == 1;
    if (!notify) { snprintf(reply, cap, "ERR no endpoint notification registered"); return; }
    if (kind != ENDPOINT_STATE_CHANGED) notify(kind, wide(ARRAY_ID), state);
    notify(ENDPOINT_STATE_CHANGED, wide(ARRAY_ID), state);
    snprintf(reply, cap, "OK %s state %u", ARRAY_ID, state);
}

static void endpoint_remove(int argc, char **argv, char *reply, size_t cap) { change(ENDPOINT_REMOVED, 4, reply, cap); }
static void endpoint_add(int argc, char **argv, char *reply, size_t cap) { change(ENDPOINT_ADDED, 1, reply, cap); }
static void endpoint_state(int argc, char **argv, char *reply, size_t cap)
{
    uint32_t state = argc > 1 ? (uint32_t)strtoul(argv[1], NULL, 0) : 0;
    if (state != 1 && state != 2 && state != 4 && state != 8) { snprintf(reply, cap, "ERR state must be 1, 2, 4 or 8"); return; }
    change(ENDPOINT_STATE_CHANGED, state, reply, cap);
}
DEVICE_CMD(endpoint_remove, endpoint_remove)
DEVICE_CMD(endpoint_add, endpoint_add)
DEVICE_CMD(endpoint_state, endpoint_state)
