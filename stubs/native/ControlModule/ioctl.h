/* Stand-in for ControlModule.dll's IOCTL exports (ioctl.c): a feature file whose device serves
   big parameters itself (instead of ioctl.c's parameter store) registers them with IOCTL_FEATURE;
   a handler answering IOCTL_NOT_SERVED leaves that parameter to the store. */
#ifndef IOCTL_H
#define IOCTL_H
#include "stub.h"

#define IOCTL_NOT_SERVED 0xFFFFFFFFu

/* get: *blob is the caller's buffer of *size bytes; on return *size is the bytes written. */
typedef uint32_t (*ioctl_get_big)(uint32_t id, void *blob, uint64_t *size);
typedef uint32_t (*ioctl_set_big)(uint32_t id, const void *blob, uint64_t size);
void ioctl_register(uint32_t feature, ioctl_get_big get, ioctl_set_big set);

#define IOCTL_FEATURE(tag, feature, get, set) \
    __attribute__((constructor)) static void ioctl_reg_##tag(void) { ioctl_register(feature, get, set); }
#endif
