/* Stand-in for RpcServer.dll: registry of the delegate slots (Set...Delegate exports) and of the
   local requests that call them. Feature files in this folder add their own with RPC_CALL. */
#ifndef RPCSERVER_H
#define RPCSERVER_H
#include "stub.h"

/* Request `name` is handled by h. slot points at the feature's stored callback (a void *
   set by its Set...Delegate export; NULL unregisters); while *slot is NULL the request gets
   "ERR name: no delegate registered". slot == NULL: h is always called. */
void rpc_register(const char *name, void **slot, stub_handler h);

/* Registers at library load: RPC_CALL(NldGetLevel, nld_slot, nld_get_level); */
#define RPC_CALL(name, slot, handler) \
    __attribute__((constructor)) static void rpc_reg_##name(void) \
    { rpc_register(#name, &(slot), handler); }

#endif
