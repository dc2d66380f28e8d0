/* Stand-in helper (not a real library): the one-line request / one-line reply TCP listener
   and the hex, GUID and UTF-16 conversions used by the stand-in handlers. */
#include "stub.h"
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

struct conn { int fd; stub_handler dispatch; };

static void *serve(void *p)
{
    struct conn c = *(struct conn *)p;
    free(p);
    char *line = malloc(STUB_LINE_MAX), *reply = malloc(STUB_LINE_MAX);
    size_t len = 0;
    ssize_t n;
    if (!line || !reply) goto out;
    while (len < STUB_LINE_MAX - 1 && (n = recv(c.fd, line + len, STUB_LINE_MAX - 1 - len, 0)) > 0) {
        len += n;
        if (memchr(line, '\n', len)) break;
    }
    line[len] = 0;
    line[strcspn(line, "\r\n")] = 0;
    char *argv[STUB_MAX_ARGS + 1], *save = NULL, *tok;
    int argc = 0;
    for (tok = strtok_r(line, " \t", &save); tok && argc < STUB_MAX_ARGS; tok = strtok_r(NULL, " \t", &save))
        argv[argc++] = tok;
    argv[argc] = NULL;
    reply[0] = 0;
    if (argc == 0) snprintf(reply, STUB_LINE_MAX, "ERR empty request");
    else c.dispatch(argc, argv, reply, STUB_LINE_MAX);
    size_t rl = strlen(reply);
    reply[rl++] = '\n';
    for (size_t off = 0; off < rl && (n = send(c.fd, reply + off, rl - off, MSG_NOSIGNAL)) > 0; off += n) {}
out:
    free(line);
    free(reply);
    close(c.fd);
    return NULL;
}

static void *accept_loop(void *p)
{
    struct conn l = *(struct conn *)p;
    free(p);
    for (;;) {
        int fd = accept(l.fd, NULL, NULL);
        if (fd < 0) {
            if (errno == EINTR || errno == ECONNABORTED) continue;
            break; /* socket shut down by stub_unlisten */
        }
        struct conn *c = malloc(sizeof *c);
        pthread_t t;
        if (!c) { close(fd); continue; }
        c->fd = fd;
        c->dispatch = l.dispatch;
        if (pthread_create(&t, NULL, serve, c) == 0) pthread_detach(t);
        else { free(c); close(fd); }
    }
    return NULL;
}

int stub_listen(const char *port_env, int default_port, stub_handler dispatch, pthread_t *out)
{
    const char *env = port_env ? getenv(port_env) : NULL;
    int port = env && atoi(env) > 0 ? atoi(env) : default_port, one = 1;
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(port) };
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return -1;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    struct conn *l = malloc(sizeof *l);
    if (!l || bind(fd, (struct sockaddr *)&a, sizeof a) < 0 || listen(fd, 16) < 0) goto fail;
    l->fd = fd;
    l->dispatch = dispatch;
    if (pthread_create(out, NULL, accept_loop, l) != 0) goto fail;
    return fd;
fail:
    fprintf(stderr, "stub: cannot listen on 127.0.0.1:%d: %s\n", port, strerror(errno));
    free(l);
    close(fd);
    return -1;
}

void stub_unlisten(int fd, pthread_t thread)
{
    if (fd < 0) return;
    shutdown(fd, SHUT_RDWR); /* wakes the blocked accept */
    pthread_join(thread, NULL);
    close(fd);
}

static int nibble(char c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10
         : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
}

int stub_hex_to_bytes(const char *hex, uint8_t *buf, size_t cap)
{
    size_t n = strlen(hex);
    if (n % 2 || n / 2 > cap) return -1;
    for (size_t i = 0; i < n / 2; i++) {
        int hi = nibble(hex[2 * i]), lo = nibble(hex[2 * i + 1]);
        if (hi < 0 || lo < 0) return -1;
        buf[i] = (uint8_t)(hi << 4 | lo);
    }
    return (int)(n / 2);
}

void stub_bytes_to_hex(const uint8_t *buf, size_t n, char *out, size_t cap)
{
    size_t i;
    for (i = 0; i < n && 2 * i + 2 < cap; i++) sprintf(out + 2 * i, "%02x", buf[i]);
    if (cap) out[2 * i] = 0;
}

int stub_parse_guid(const char *s, stub_guid *g)
{
    unsigned d1, d2, d3, b[8];
    int end = 0;
    if (*s == '{') s++;
    if (sscanf(s, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x%n", &d1, &d2, &d3, &b[0], &b[1], &b[2],
               &b[3], &b[4], &b[5], &b[6], &b[7], &end) != 11 || end != 36)
        return -1;
    if (s[36] && strcmp(s + 36, "}")) return -1;
    g->Data1 = d1;
    g->Data2 = (uint16_t)d2;
    g->Data3 = (uint16_t)d3;
    for (int i = 0; i < 8; i++) g->Data4[i] = (uint8_t)b[i];
    return 0;
}

void stub_format_guid(const stub_guid *g, char *out)
{
    const uint8_t *b = g->Data4;
    sprintf(out, "%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x", (unsigned)g->Data1, g->Data2,
            g->Data3, b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7]);
}

size_t stub_utf16_to_utf8(const uint16_t *s, char *out, size_t cap)
{
    size_t o = 0;
    if (!cap) return 0;
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        int n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (o + n >= cap) break;
        if (n == 1) { out[o++] = (char)c; continue; }
        out[o++] = (char)((0xF00 >> n) | (c >> (6 * (n - 1))));
        for (int k = n - 2; k >= 0; k--) out[o++] = (char)(0x80 | ((c >> (6 * k)) & 0x3F));
    }
    out[o] = 0;
    return o;
}

size_t stub_utf8_to_utf16(const char *s, uint16_t *out, size_t cap)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t o = 0;
    if (!cap) return 0;
    while (p && *p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= 0x7F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (o + 2 >= cap) break;
            c -= 0x10000;
            out[o++] = (uint16_t)(0xD800 | (c >> 10));
            out[o++] = (uint16_t)(0xDC00 | (c & 0x3FF));
        } else {
            if (o + 1 >= cap) break;
            out[o++] = (uint16_t)c;
        }
    }
    out[o] = 0;
    return o;
}
