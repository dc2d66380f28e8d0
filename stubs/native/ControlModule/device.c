/* Stand-in for the device side of ControlModule.dll: a local line-protocol listener (127.0.0.1,
   port from MITERIA_DEVICE_PORT, default 47002), started when the library loads, that takes
   commands for the simulated device. */
#include "device.h"
#include <stdio.h>
#include <string.h>

#define DEVICE_MAX_CMDS 128

static struct { const char *name; stub_handler h; } cmds[DEVICE_MAX_CMDS];
static int ncmds;

void device_register(const char *name, stub_handler h)
{
    if (ncmds < DEVICE_MAX_CMDS) {
        cmds[ncmds].name = name;
        cmds[ncmds++].h = h;
    } else
        fprintf(stderr, "device stand-in: too many commands, %s dropped\n", name);
}

static void help(int argc, char **argv, char *reply, size_t cap)
{
    size_t n = snprintf(reply, cap, "OK");
    for (int i = 0; i < ncmds && n < cap; i++)
        n += snprintf(reply + n, cap - n, " %s", cmds[i].name);
}
DEVICE_CMD(help, help)

static void dispatch(int argc, char **argv, char *reply, size_t cap)
{
    for (int i = 0; i < ncmds; i++)
        if (!strcmp(cmds[i].name, argv[0])) {
            cmds[i].h(argc, argv, reply, cap);
            return;
        }
    snprintf(reply, cap, "ERR unknown device command %s", argv[0]);
}

/* Commands are looked up per request, so constructor order does not matter. */
__attribute__((constructor)) static void device_start(void)
{
    pthread_t t;
    stub_listen("MITERIA_DEVICE_PORT", 47002, dispatch, &t);
}
