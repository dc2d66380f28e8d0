/* Stand-in for IntelWovSDK.dll, the WoV SDK that merges key phrase models into one DSP package
   (LPE data): it keeps the acoustic model and the constraints it is given, and per session the
   models set on it; the package is a header ("LPE1", model count) followed by the acoustic
   model, the constraints and each model, each as a 32-bit size and its bytes. */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

#define MAX_SESSIONS 8
#define MAX_MODELS 16

enum { OK = 0, INVALID_SIZE = 2, INVALID_SESSION = 5, INVALID_VALUE = 6, NOT_CONFIGURED = 9, ALLOWED_MAXIMUM_EXCEEDED = 13 };
enum { ATTRIBUTE_LPE_CONSTRAINTS = 19, ATTRIBUTEBIN_KPD_AM = 1 };

typedef struct { void *Data; uint32_t Size; } memory_region;   /* DataTypes.MemoryRegion */
typedef struct { uint8_t *data; uint32_t size; } blob;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static blob acoustic, constraints;
static struct { int used; blob models[MAX_MODELS]; float thresholds[MAX_MODELS]; int nmodels; } sessions[MAX_SESSIONS];

static int keep(blob *b, const memory_region *m)
{
    if (!m || !m->Data || !m->Size) return INVALID_VALUE;
    uint8_t *copy = malloc(m->Size);
    if (!copy) return INVALID_SIZE;
    memcpy(copy, m->Data, m->Size);
    free(b->data);
    b->data = copy;
    b->size = m->Size;
    return OK;
}

int32_t IWoVInitSession(uint32_t *session)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < MAX_SESSIONS && sessions[i].used) i++;
    if (i < MAX_SESSIONS) {
        memset(&sessions[i], 0, sizeof sessions[i]);
        sessions[i].used = 1;
        *session = (uint32_t)i + 1;
    }
    pthread_mutex_unlock(&lock);
    return i < MAX_SESSIONS ? OK : ALLOWED_MAXIMUM_EXCEEDED;
}

static int session_index(uint32_t session)
{
    return session >= 1 && session <= MAX_SESSIONS && sessions[session - 1].used ? (int)session - 1 : -1;
}

void IWoVDestroySession(uint32_t session)
{
    pthread_mutex_lock(&lock);
    int i = session_index(session);
    if (i >= 0) {
        for (int m = 0; m < sessions[i].nmodels; m++) free(sessions[i].models[m].data);
        sessions[i].used = 0;
    }
    pthread_mutex_unlock(&lock);
}

int32_t IWoVInit(uint32_t session, uint32_t component) { return session_index(session) >= 0 ? OK : INVALID_SESSION; }
int32_t IWoVReset(uint32_t session, uint32_t component) { return session_index(session) >= 0 ? OK : INVALID_SESSION; }

int32_t IWoVSetAttribute(uint32_t attribute, const memory_region *value)
{
    if (attribute != ATTRIBUTE_LPE_CONSTRAINTS) return OK;
    pthread_mutex_lock(&lock);
    int rc = keep(&constraints, value);
    pthread_mutex_unlock(&lock);
    return rc;
}

int32_t IWoVSetBinAttribute(uint32_t attribute, const memory_region *value)
{
    if (attribute != ATTRIBUTEBIN_KPD_AM) return INVALID_VALUE;
    pthread_mutex_lock(&lock);
    int rc = keep(&acoustic, value);
    pthread_mutex_unlock(&lock);
    return rc;
}

int32_t IWoVSetModel(uint32_t session, const memory_region *model)
{
    pthread_mutex_lock(&lock);
    int i = session_index(session), rc = INVALID_SESSION;
    if (i >= 0)
        rc = sessions[i].nmodels == MAX_MODELS ? ALLOWED_MAXIMUM_EXCEEDED : keep(&sessions[i].models[sessions[i].nmodels], model);
    if (rc == OK) sessions[i].nmodels++;
    pthread_mutex_unlock(&lock);
    return rc;
}

int32_t IWoVSetModelThreshold(uint32_t session, uint32_t index, float threshold)
{
    pthread_mutex_lock(&lock);
    int i = session_index(session), rc = i < 0 ? INVALID_SESSION : index >= (uint32_t)sessions[i].nmodels ? INVALID_VALUE : OK;
    if (rc == OK) sessions[i].thresholds[index] = threshold;
    pthread_mutex_unlock(&lock);
    return rc;
}

static void put(uint8_t **p, const void *data, uint32_t n) { memcpy(*p, data, n); *p += n; }
static void put_blob(uint8_t **p, const blob *b) { put(p, &b->size, 4); if (b->size) put(p, b->data, b->size); }

/* NULL buffer: *size gets the package size; else the package is written if it fits *size. */
int32_t IWoVPrepareLpeData(uint32_t session, uint8_t *buffer, uint32_t *size)
{
    pthread_mutex_lock(&lock);
    int i = session_index(session), rc = OK;
    if (i < 0) rc = INVALID_SESSION;
    else if (!acoustic.size || !constraints.size || !sessions[i].nmodels) rc = NOT_CONFIGURED;
    uint32_t n = 8 + 4 + acoustic.size + 4 + constraints.size;
    for (int m = 0; rc == OK && m < sessions[i].nmodels; m++) n += 4 + sessions[i].models[m].size;
    if (rc == OK && buffer && *size < n) rc = INVALID_SIZE;
    if (rc == OK && buffer) {
        uint8_t *p = buffer;
        uint32_t count = (uint32_t)sessions[i].nmodels;
        put(&p, "LPE1", 4);
        put(&p, &count, 4);
        put_blob(&p, &acoustic);
        put_blob(&p, &constraints);
        for (int m = 0; m < sessions[i].nmodels; m++) put_blob(&p, &sessions[i].models[m]);
    }
    if (rc == OK) *size = n;
    pthread_mutex_unlock(&lock);
    return rc;
}
