/* Stand-in for Windows' kernel32.dll on Linux, built as libkernel32.so beside Send2Print.exe:
 * only the two calls that the program makes, on dlopen and dlinfo. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <string.h>

/* The handle of an already loaded shared object of that name, else 0. */
void *GetModuleHandle(const char *name)
{
    return dlopen(name, RTLD_LAZY | RTLD_NOLOAD);
}

/* Writes the loaded object's path and gives its length, else 0. */
unsigned GetModuleFileName(void *module, char *buffer, int size)
{
    struct link_map *map;
    size_t length;

    if (module == NULL || size <= 0 || dlinfo(module, RTLD_DI_LINKMAP, &map) != 0)
        return 0;
    length = strlen(map->l_name);
    if (length >= (size_t)size)
        length = size - 1;
    memcpy(buffer, map->l_name, length);
    buffer[length] = '\0';
    return length;
}
