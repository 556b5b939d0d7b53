/*
 * Stand-in for Windows' kernel32.dll, for running on Linux: the exports that
 * appupdatercommon.native.kernel32.NativeMethods declares, done with dlopen and dlsym.
 * Built by the test project into libkernel32.so beside the library.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

static unsigned int error_mode = 0;

/* The library name arrives as UTF-16 (CharSet.Unicode); dlopen takes UTF-8. */
void *LoadLibraryW(const uint16_t *name)
{
    size_t length = 0;
    while (name[length] != 0)
        length++;

    char *utf8 = malloc(length * 3 + 1);
    char *out = utf8;
    if (utf8 == NULL)
        return NULL;

    for (size_t i = 0; i < length; i++) {
        uint16_t c = name[i];
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;

    void *handle = dlopen(utf8, RTLD_NOW);
    free(utf8);
    return handle;
}

/* The export name arrives single-byte (LPStr). */
void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

unsigned int GetErrorMode(void)
{
    return error_mode;
}

unsigned int SetErrorMode(unsigned int mode)
{
    unsigned int previous = error_mode;
    error_mode = mode;
    return previous;
}
