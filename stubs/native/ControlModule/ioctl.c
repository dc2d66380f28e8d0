/* Stand-in for the IOCTL and endpoint-device exports of ControlModule.dll: a plain device that
   keeps tiny and big parameters per (feature, parameterId), so a set then a get returns what was
   set (unset: 0 / empty), and records added endpoint devices. A feature's own big parameters go
   to the handlers registered with IOCTL_FEATURE (ioctl.h). */
#include "ioctl.h"
#include <stdlib.h>
#include <string.h>

#define MAX_PARAMS 256
#define MAX_ENDPOINTS 32
#define DEVICE_PATH "\\\\?\\ROOT#MEDIA#0000#{6994ad04-93ef-11d0-a3cc-00a0c9223196}\\stub"

enum { TYPE_OED, TYPE_HPAL };                 /* IoctlControlType */
struct ioctl_handle { int type; };
struct param { uint32_t feature, id, tiny; uint8_t *blob; uint64_t size; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct param params[MAX_PARAMS];
static int nparams;
static char endpoints[MAX_ENDPOINTS][512];
static struct { uint32_t feature; ioctl_get_big get; ioctl_set_big set; } served[8];
static int nserved;

void ioctl_register(uint32_t feature, ioctl_get_big get, ioctl_set_big set)
{
    if (nserved < 8) served[nserved].feature = feature, served[nserved].get = get, served[nserved++].set = set;
}

/* Caller holds lock. Returns the entry for (feature, id), adding it if create; NULL if absent. */
static struct param *find(uint32_t feature, uint32_t id, int create)
{
    for (int i = 0; i < nparams; i++)
        if (params[i].feature == feature && params[i].id == id) return &params[i];
    if (!create || nparams == MAX_PARAMS) return NULL;
    params[nparams] = (struct param){ .feature = feature, .id = id };
    return &params[nparams++];
}

static void *create(int type)
{
    struct ioctl_handle *h = malloc(sizeof *h);
    if (h) h->type = type;
    return h;
}

void *CreateIOCTLControlInstance(void) { return create(TYPE_OED); }
void *CreateLpalInstance(void) { return create(TYPE_OED); }
void *CreateHpalInstance(void) { return create(TYPE_HPAL); }
void DisposeIOCTLControl(void *h) { free(h); }

uint32_t GetTinyParameter(void *h, uint32_t feature, uint32_t id, uint32_t *data)
{
    pthread_mutex_lock(&lock);
    struct param *p = find(feature, id, 0);
    *data = p ? p->tiny : 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

uint32_t SetTinyParameter(void *h, uint32_t feature, uint32_t id, uint32_t data, int32_t set_as_default)
{
    pthread_mutex_lock(&lock);
    struct param *p = find(feature, id, 1);
    if (p) p->tiny = data;
    pthread_mutex_unlock(&lock);
    return p ? 0 : 1;
}

/* *blob is the caller's buffer of *size bytes (NULL: one is malloc'ed, freed by the caller with
   Marshal.FreeCoTaskMem, i.e. free()); on return *size is the number of bytes written. */
uint32_t GetBigParameter(void *h, uint32_t feature, uint32_t id, void **blob, uint64_t *size)
{
    for (int i = 0; i < nserved; i++)
        if (served[i].feature == feature && *blob) {
            uint32_t rc = served[i].get(id, *blob, size);
            if (rc != IOCTL_NOT_SERVED) return rc;
        }
    pthread_mutex_lock(&lock);
    struct param *p = find(feature, id, 0);
    uint64_t n = p ? p->size : 0;
    if (*blob && n > *size) n = *size;
    if (!*blob && n) *blob = malloc(n);
    if (n && *blob) memcpy(*blob, p->blob, n);
    *size = *blob ? n : 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

uint32_t SetBigParameter(void *h, uint32_t feature, uint32_t id, const void *blob, uint64_t size)
{
    for (int i = 0; i < nserved; i++)
        if (served[i].feature == feature) {
            uint32_t rc = served[i].set(id, blob, size);
            if (rc != IOCTL_NOT_SERVED) return rc;
        }
    uint8_t *copy = size ? malloc(size) : NULL;
    if (size && !copy) return 1;
    if (size) memcpy(copy, blob, size);
    pthread_mutex_lock(&lock);
    struct param *p = find(feature, id, 1);
    if (p) {
        free(p->blob);
        p->blob = copy;
        p->size = size;
    } else
        free(copy);
    pthread_mutex_unlock(&lock);
    return p ? 0 : 1;
}

uint32_t GetStructParameter(void *h, uint32_t ioctl_code, uint32_t feature, void **data, uint32_t size)
{
    if (*data) memset(*data, 0, size);
    return 0;
}

/* Mono's Marshal.PtrToStringAuto reads 8-bit text on Linux; freed with FreeCoTaskMem (free). */
uint32_t GetDevicePath(void *h, char **path)
{
    *path = strdup(DEVICE_PATH);
    return 0;
}

uint32_t EnumerateAudioDevices(void) { return 0; }

int32_t AddEndpointDevice(const uint16_t *device_id)
{
    char id[512];
    stub_utf16_to_utf8(device_id, id, sizeof id);
    pthread_mutex_lock(&lock);
    int i, free_i = -1;
    for (i = 0; i < MAX_ENDPOINTS && strcmp(endpoints[i], id); i++)
        if (free_i < 0 && !endpoints[i][0]) free_i = i;
    if (i == MAX_ENDPOINTS && free_i >= 0) strcpy(endpoints[free_i], id);
    pthread_mutex_unlock(&lock);
    return 1;
}

void RemoveEndpointDevice(const uint16_t *device_id)
{
    char id[512];
    stub_utf16_to_utf8(device_id, id, sizeof id);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_ENDPOINTS; i++)
        if (id[0] && !strcmp(endpoints[i], id)) endpoints[i][0] = 0;
    pthread_mutex_unlock(&lock);
}
