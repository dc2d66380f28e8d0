/* Stand-in helper (not a real library): line-protocol TCP listener and small conversions
   shared by the native stand-ins. Compiled into every stubs/bin/lib<Name>.so, hidden. */
#ifndef STUB_H
#define STUB_H
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>

#pragma GCC visibility push(hidden)

#define STUB_MAX_ARGS 32
#define STUB_LINE_MAX 65536   /* request line and reply line limit */

/* argv[0] is the request name; write one reply line (no newline) into reply. */
typedef void (*stub_handler)(int argc, char **argv, char *reply, size_t cap);

/* Listen on 127.0.0.1:<getenv(port_env) or default_port>; one thread per connection,
   each reads one line, calls dispatch, writes reply + "\n", closes.
   Returns the listening socket (>= 0) and the accept thread in *out, or -1. */
int stub_listen(const char *port_env, int default_port, stub_handler dispatch, pthread_t *out);
/* Stop accepting: close the listening socket and join the accept thread. */
void stub_unlisten(int fd, pthread_t thread);

/* "0a1b..." -> bytes; returns byte count, or -1 if malformed or longer than cap. */
int stub_hex_to_bytes(const char *hex, uint8_t *buf, size_t cap);
/* bytes -> lowercase hex, NUL-terminated, truncated to fit cap. */
void stub_bytes_to_hex(const uint8_t *buf, size_t n, char *out, size_t cap);

/* Same layout as the Windows GUID (what C# Guid marshals to). */
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } stub_guid;
/* "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" (braces allowed) -> guid; 0 on success, -1 if bad. */
int stub_parse_guid(const char *s, stub_guid *g);
/* guid -> text without braces; out needs 37 bytes. */
void stub_format_guid(const stub_guid *g, char *out);

/* UTF-16 (CharSet.Unicode strings) <-> UTF-8; NUL-terminated, truncated to cap units.
   Return the number of units written (without the NUL). */
size_t stub_utf16_to_utf8(const uint16_t *s, char *out, size_t cap);
size_t stub_utf8_to_utf16(const char *s, uint16_t *out, size_t cap);

/* Mono waitable events (mono_event.c); only usable inside a Mono process.
   create: new auto-reset event handle (NULL if not in Mono). set: signal any Mono event handle,
   including one made by C# (SafeWaitHandle.DangerousGetHandle()); returns 1 on success.
   wait: 1 if signalled within ms (-1 = forever), 0 on timeout, -1 on error. */
void *stub_mono_event_create(void);
int stub_mono_event_set(void *handle);
int stub_mono_event_wait(void *handle, int ms);

#pragma GCC visibility pop
#endif
