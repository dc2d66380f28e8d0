/* Stand-in for the device side of ControlModule.dll: the "device control" listener through which
   a client drives the simulated device (e.g. `nld_level 40`). Feature files in this folder add
   their commands with DEVICE_CMD. */
#ifndef DEVICE_H
#define DEVICE_H
#include "stub.h"

/* Command `name` (argv[0]) is handled by h, which writes one reply line ("OK ..." / "ERR ..."). */
void device_register(const char *name, stub_handler h);

/* Registers at library load: DEVICE_CMD(nld_level, nld_level_cmd); */
#define DEVICE_CMD(name, handler) \
    __attribute__((constructor)) static void device_reg_##name(void) \
    { device_register(#name, handler); }

#endif
