/* Stand-in for the process functions of Windows' kernel32.dll the service calls: its working set
   limits (kept per process, here as set through SetProcessWorkingSetSizeEx) and duplicating a
   handle of a client process (client and service handles are the same here). */
#include "stub.h"

#define CURRENT_PROCESS ((void *)-1)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int32_t min_size = 200 * 1024, max_size = 1380 * 1024;   /* Windows' defaults */
static uint32_t quota_flags;

int32_t GetProcessWorkingSetSizeEx(void *process, int32_t *minimum, int32_t *maximum, uint32_t *flags)
{
    pthread_mutex_lock(&lock);
    *minimum = min_size;
    *maximum = max_size;
    *flags = quota_flags;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t SetProcessWorkingSetSizeEx(void *process, int32_t minimum, int32_t maximum, uint32_t flags)
{
    if (minimum <= 0 || maximum < minimum) return 0;
    pthread_mutex_lock(&lock);
    min_size = minimum;
    max_size = maximum;
    quota_flags = flags;
    pthread_mutex_unlock(&lock);
    return 1;
}

void *GetCurrentProcess(void) { return CURRENT_PROCESS; }

/* Any running process can be opened; the process handle is its pid. */
void *OpenProcess(uint32_t access, int32_t inherit, uint32_t pid) { return pid ? (void *)(uintptr_t)pid : NULL; }

int32_t CloseHandle(void *handle) { return handle != NULL; }

int32_t DuplicateHandle(void *source_process, void *source, void *target_process, void **target,
                        uint32_t access, int32_t inherit, uint32_t options)
{
    if (!source_process || !source) return 0;
    *target = source;
    return 1;
}
