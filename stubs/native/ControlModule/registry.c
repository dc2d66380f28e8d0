/* Stand-in for ControlModule.dll's registry and device-interface exports. A device interface's
   registry key is the folder
     $MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset/control/deviceclasses/<name>
   where <name> is the last part of the device path, lowercased (the IOCTL device's is "stub");
   values are read from its values.xml (Mono's registry format), subkeys are its subfolders. The
   present device interfaces are the folders there. */
#define _GNU_SOURCE
#include "stub.h"
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define CLASSES "/LocalMachine/system/currentcontrolset/control/deviceclasses"

static char *classes_dir(void)
{
    static char dir[1024];
    snprintf(dir, sizeof dir, "%s" CLASSES, getenv("MONO_REGISTRY_PATH") ? getenv("MONO_REGISTRY_PATH") : ".");
    return dir;
}

/* key folder + "/" + subkey with '\' as '/', lowercased; NULL if it is no folder. */
static char *key_path(const char *key, const uint16_t *subkey)
{
    char sub[512] = "", *path = malloc(2048);
    struct stat st;
    if (subkey) stub_utf16_to_utf8(subkey, sub, sizeof sub);
    for (char *p = sub; *p; p++) *p = *p == '\\' ? '/' : tolower((unsigned char)*p);
    snprintf(path, 2048, "%s%s%s", key, sub[0] ? "/" : "", sub);
    if (stat(path, &st) || !S_ISDIR(st.st_mode)) { free(path); return NULL; }
    return path;
}

static uint16_t *wide_dup(const char *s)
{
    size_t n = strlen(s) + 1;
    uint16_t *w = malloc(n * sizeof *w);
    stub_utf8_to_utf16(s, w, n);
    return w;
}

uint32_t ReadInterfaceRegistryKeyExport(const uint16_t *device_name, void **key)
{
    char name[512], *last;
    stub_utf16_to_utf8(device_name ? device_name : (const uint16_t *)u"", name, sizeof name);
    last = strrchr(name, '\\') ? strrchr(name, '\\') + 1 : name;
    for (char *p = last; *p; p++) *p = tolower((unsigned char)*p);
    char base[1024];
    snprintf(base, sizeof base, "%s/%s", classes_dir(), last);
    *key = last[0] ? key_path(base, NULL) : NULL;
    return *key ? 0 : 2;   /* ERROR_FILE_NOT_FOUND */
}

uint32_t RegCloseKeyExport(void *key)
{
    free(key);
    return 0;
}

/* Finds <value name="NAME" ...>TEXT</value> in values.xml; the text is returned as UTF-16. */
uint32_t GetRegKeyValueExport(const char *key, const uint16_t *value_name, uint16_t **value, const uint16_t *subkey)
{
    char *dir = key ? key_path(key, subkey) : NULL, file[2100], name[256], pattern[300];
    if (!dir) return 2;
    snprintf(file, sizeof file, "%s/values.xml", dir);
    free(dir);
    FILE *f = fopen(file, "r");
    if (!f) return 2;
    static char xml[65536];
    size_t n = fread(xml, 1, sizeof xml - 1, f);
    fclose(f);
    xml[n] = 0;
    stub_utf16_to_utf8(value_name, name, sizeof name);
    snprintf(pattern, sizeof pattern, "name=\"%s\"", name);
    char *at = strcasestr(xml, pattern), *start, *end;
    if (!at || !(start = strchr(at, '>')) || !(end = strstr(++start, "</value>"))) return 2;
    *end = 0;
    char text[4096], *o = text;
    for (char *p = start; *p && o < text + sizeof text - 1; ) {
        static const char *ent[][2] = { {"&amp;", "&"}, {"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&apos;", "'"} };
        int done = 0;
        for (int i = 0; i < 5 && !done; i++)
            if (!strncmp(p, ent[i][0], strlen(ent[i][0]))) { *o++ = ent[i][1][0]; p += strlen(ent[i][0]); done = 1; }
        if (!done) *o++ = *p++;
    }
    *o = 0;
    *value = wide_dup(text);
    return 0;
}

/* Subkeys are listed in name order. */
static int by_name(const void *a, const void *b)
{
    const uint16_t *x = *(uint16_t *const *)a, *y = *(uint16_t *const *)b;
    while (*x && *x == *y) x++, y++;
    return *x - *y;
}

uint32_t GetSubKeysExport(const char *key, uint16_t ***subkeys, uint32_t *count, const uint16_t *subkey)
{
    char *dir = key ? key_path(key, subkey) : NULL;
    *count = 0;
    *subkeys = NULL;
    if (!dir) return 2;
    DIR *d = opendir(dir);
    struct dirent *e;
    struct stat st;
    char path[2400];
    while (d && (e = readdir(d))) {
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (e->d_name[0] == '.' || stat(path, &st) || !S_ISDIR(st.st_mode)) continue;
        *subkeys = realloc(*subkeys, (*count + 1) * sizeof **subkeys);
        (*subkeys)[(*count)++] = wide_dup(e->d_name);
    }
    if (d) closedir(d);
    free(dir);
    qsort(*subkeys, *count, sizeof **subkeys, by_name);
    return 0;
}

/* Multi-string of the present interfaces' paths: \\?\ROOT#MEDIA#0000#{class}\<name>. */
static size_t interface_list(stub_guid cls, uint16_t *out, size_t cap)
{
    char guid[37], path[600];
    size_t n = 0;
    stub_format_guid(&cls, guid);
    DIR *d = opendir(classes_dir());
    struct dirent *e;
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        snprintf(path, sizeof path, "\\\\?\\ROOT#MEDIA#0000#{%s}\\%s", guid, e->d_name);
        size_t len = strlen(path) + 1;
        if (out && n + len < cap) stub_utf8_to_utf16(path, out + n, len);
        n += len;
    }
    if (d) closedir(d);
    if (out && n < cap) out[n] = 0;
    return n + 1;
}

uint32_t GetDeviceInterfaceListSizeExport(uint32_t *size, stub_guid cls, const uint16_t *device_id, uint32_t flags)
{
    *size = interface_list(cls, NULL, 0);
    return 0;
}

uint32_t GetDeviceInterfaceListExport(stub_guid cls, const uint16_t *device_id, uint16_t *buffer, uint32_t size, uint32_t flags)
{
    return interface_list(cls, buffer, size) > size ? 0x1A : 0;   /* CR_BUFFER_SMALL */
}
