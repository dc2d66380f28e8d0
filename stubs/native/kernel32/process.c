/* Stand-in for the process-handle functions of Windows' kernel32.dll (OpenProcess,
   GetCurrentProcess, DuplicateHandle, CloseHandle): a process handle is the process id; a
   handle can be duplicated only within this process (where it is the same handle), as handles
   of other processes are out of reach here. */
#include "stub.h"
#include <errno.h>
#include <signal.h>
#include <unistd.h>

#define CURRENT_PROCESS ((void *)(intptr_t)-1)

void *OpenProcess(uint32_t access, int32_t inherit, uint32_t pid)
{
    (void)access; (void)inherit;
    if (pid == (uint32_t)getpid()) return CURRENT_PROCESS;
    return pid && (kill((pid_t)pid, 0) == 0 || errno == EPERM) ? (void *)(intptr_t)pid : NULL;
}

void *GetCurrentProcess(void) { return CURRENT_PROCESS; }

int32_t DuplicateHandle(void *source_process, void *source, void *target_process, void **target,
                        uint32_t access, int32_t inherit, uint32_t options)
{
    (void)access; (void)inherit; (void)options;
    if (source_process != CURRENT_PROCESS || target_process != CURRENT_PROCESS || !source) return 0;
    *target = source;
    return 1;
}

int32_t CloseHandle(void *handle) { return handle != NULL; }
