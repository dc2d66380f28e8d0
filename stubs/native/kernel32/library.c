/* Stand-in for the library-loading functions of Windows' kernel32.dll: LoadLibraryExW,
   GetProcAddress and FreeLibrary, done with dlopen/dlsym/dlclose. */
#include "stub.h"
#include <dlfcn.h>

void *LoadLibraryExW(const uint16_t *path, void *file, uint32_t flags)
{
    char p[4096];
    (void)file; (void)flags;
    stub_utf16_to_utf8(path, p, sizeof p);
    return dlopen(p, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : NULL; }

int32_t FreeLibrary(void *module) { return module && dlclose(module) == 0; }
