/* Stand-in for the Windows fusion.dll: CreateAssemblyCache hands out an IAssemblyCache whose
   UninstallAssembly removes an assembly, by its display name, from a GAC folder in Mono's layout
   (<root>/<name>/<version>_<culture>_<token>/). The root is the GAC_ROOT environment variable. The
   other methods of the interface answer E_NOTIMPL. */
#define _XOPEN_SOURCE 500
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define S_OK 0
#define E_NOTIMPL ((int32_t)0x80004001)
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_FAIL ((int32_t)0x80004005)

enum { Uninstalled = 1, AlreadyUninstalled = 3 };

typedef struct AssemblyCache AssemblyCache;
typedef struct { void *methods[8]; } AssemblyCacheVtbl;
struct AssemblyCache { const AssemblyCacheVtbl *vtbl; int refs; };

static int32_t QueryInterface(AssemblyCache *self, const void *iid, void **out) { *out = self; self->refs++; return S_OK; }
static uint32_t AddRef(AssemblyCache *self) { return ++self->refs; }
static uint32_t Release(AssemblyCache *self)
{
    int refs = --self->refs;
    if (refs == 0)
        free(self);
    return refs;
}
static int32_t NotImplemented(void) { return E_NOTIMPL; }

/* The value of "Key=" in a display name such as "Name, Version=1.0.0.0, Culture=neutral, ...". */
static void field(const char *name, const char *key, char *out, size_t size)
{
    const char *at = strstr(name, key);
    size_t n = 0;
    if (at)
        for (at += strlen(key); *at && *at != ',' && *at != ' ' && n + 1 < size; at++)
            out[n++] = *at;
    out[n] = 0;
}

static int removeEntry(const char *path, const struct stat *sb, int flag, struct FTW *ftw) { return remove(path); }

static int32_t UninstallAssembly(AssemblyCache *self, uint32_t flags, const uint16_t *wideName, void *reference, int32_t *disposition)
{
    char name[512], simple[256], version[64], culture[64], token[64], dir[2048];
    const char *root = getenv("GAC_ROOT");
    size_t n = 0;
    if (!wideName || !root)
        return wideName ? E_FAIL : E_INVALIDARG;
    for (; wideName[n] && n + 1 < sizeof name; n++)
        name[n] = (char)wideName[n];
    name[n] = 0;
    n = strcspn(name, ",");
    snprintf(simple, sizeof simple, "%.*s", (int)n, name);
    field(name, "Version=", version, sizeof version);
    field(name, "Culture=", culture, sizeof culture);
    field(name, "PublicKeyToken=", token, sizeof token);
    if (strcmp(culture, "neutral") == 0)
        culture[0] = 0;
    snprintf(dir, sizeof dir, "%s/%s/%s_%s_%s", root, simple, version, culture, token);
    if (access(dir, F_OK) != 0) {
        *disposition = AlreadyUninstalled;
        return S_OK;
    }
    if (nftw(dir, removeEntry, 16, FTW_DEPTH | FTW_PHYS) != 0)
        return E_FAIL;
    snprintf(dir, sizeof dir, "%s/%s", root, simple);
    rmdir(dir); /* the name's folder goes once its last version is gone */
    *disposition = Uninstalled;
    return S_OK;
}

static const AssemblyCacheVtbl vtbl = { {
    (void *)QueryInterface, (void *)AddRef, (void *)Release, (void *)UninstallAssembly,
    (void *)NotImplemented, (void *)NotImplemented, (void *)NotImplemented, (void *)NotImplemented,
} };

int32_t CreateAssemblyCache(AssemblyCache **cache, uint32_t reserved)
{
    *cache = malloc(sizeof **cache);
    (*cache)->vtbl = &vtbl;
    (*cache)->refs = 1;
    return S_OK;
}
