/* Stand-in for RpcServer.dll: instead of the real RPC endpoint, a local line-protocol listener
   (127.0.0.1, port from MITERIA_RPC_PORT, default 47001) through which a client calls the
   callbacks the service registered with the Set...Delegate exports. */
#include "rpcserver.h"
#include <stdio.h>
#include <string.h>

#define RPC_MAX_CALLS 256

static struct { const char *name; void **slot; stub_handler h; } calls[RPC_MAX_CALLS];
static int ncalls;
static int listen_fd = -1;
static pthread_t listen_thread;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void rpc_register(const char *name, void **slot, stub_handler h)
{
    if (ncalls < RPC_MAX_CALLS) {
        calls[ncalls].name = name;
        calls[ncalls].slot = slot;
        calls[ncalls++].h = h;
    } else
        fprintf(stderr, "rpcserver stand-in: too many calls, %s dropped\n", name);
}

static void dispatch(int argc, char **argv, char *reply, size_t cap)
{
    for (int i = 0; i < ncalls; i++) {
        if (strcmp(calls[i].name, argv[0])) continue;
        if (calls[i].slot && !__atomic_load_n(calls[i].slot, __ATOMIC_SEQ_CST))
            snprintf(reply, cap, "ERR %s: no delegate registered", argv[0]);
        else
            calls[i].h(argc, argv, reply, cap);
        return;
    }
    snprintf(reply, cap, "ERR unknown call %s", argv[0]);
}

int RpcServerInit(void)
{
    pthread_mutex_lock(&lock);
    if (listen_fd < 0)
        listen_fd = stub_listen("MITERIA_RPC_PORT", 47001, dispatch, &listen_thread);
    int rc = listen_fd < 0 ? -1 : 0;
    pthread_mutex_unlock(&lock);
    return rc;
}

int RpcServerDeinit(void)
{
    pthread_mutex_lock(&lock);
    stub_unlisten(listen_fd, listen_thread);
    listen_fd = -1;
    pthread_mutex_unlock(&lock);
    return 0;
}
