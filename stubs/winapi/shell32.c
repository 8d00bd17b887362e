/*
 * Stand-in for shell32.dll on hosts that are not Windows, loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config. Only SHGetPropertyStoreFromParsingName, which PropSysWrapper
 * declares: it fails with HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND) for a missing file and otherwise
 * returns a COM property store (the IUnknown and IPropertyStore vtable, which Mono's COM interop
 * calls on Linux too). SetValue keeps VT_CLSID values; Commit saves them beside the file, in
 * "<file>.properties", one line "<name>={CLSID}" each, <name> being the canonical name of the key,
 * or "{fmtid},pid" for a key the table of winapi.h does not name.
 */
#include <sys/stat.h>
#include "winapi.h"

#define MAX_VALUES 16

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
static const GUID IID_IPropertyStore = { 0x886D8EEB, 0x8CF2, 0x4446, { 0x8D, 0x02, 0xCD, 0xBA, 0x1D, 0xBD, 0xCF, 0x99 } };

typedef struct PropertyStore PropertyStore;

/* IPropertyStore, in its COM order */
typedef struct {
    HRESULT (*QueryInterface)(PropertyStore *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(PropertyStore *self);
    uint32_t (*Release)(PropertyStore *self);
    HRESULT (*GetCount)(PropertyStore *self, DWORD *count);
    HRESULT (*GetAt)(PropertyStore *self, DWORD index, PROPERTYKEY *key);
    HRESULT (*GetValue)(PropertyStore *self, const PROPERTYKEY *key, PROPVARIANT *value);
    HRESULT (*SetValue)(PropertyStore *self, const PROPERTYKEY *key, const PROPVARIANT *value);
    HRESULT (*Commit)(PropertyStore *self);
} PropertyStoreVtbl;

struct PropertyStore {
    const PropertyStoreVtbl *vtbl;
    uint32_t references;
    char *valuesPath;
    size_t count;
    PROPERTYKEY keys[MAX_VALUES];
    GUID values[MAX_VALUES];
};

static HRESULT QueryInterface(PropertyStore *self, const GUID *iid, void **object)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(iid, &IID_IPropertyStore, sizeof(GUID)) != 0) {
        *object = NULL;
        return E_NOINTERFACE;
    }
    self->references++;
    *object = self;
    return S_OK;
}

static uint32_t AddRef(PropertyStore *self)
{
    return ++self->references;
}

static uint32_t Release(PropertyStore *self)
{
    uint32_t references = --self->references;
    if (references == 0) {
        free(self->valuesPath);
        free(self);
    }
    return references;
}

static HRESULT GetCount(PropertyStore *self, DWORD *count)
{
    (void)self, (void)count;
    return E_NOTIMPL;
}

static HRESULT GetAt(PropertyStore *self, DWORD index, PROPERTYKEY *key)
{
    (void)self, (void)index, (void)key;
    return E_NOTIMPL;
}

static HRESULT GetValue(PropertyStore *self, const PROPERTYKEY *key, PROPVARIANT *value)
{
    (void)self, (void)key, (void)value;
    return E_NOTIMPL;
}

static HRESULT SetValue(PropertyStore *self, const PROPERTYKEY *key, const PROPVARIANT *value)
{
    if (value->vt != VT_CLSID)
        return E_NOTIMPL;
    size_t i = 0;
    while (i < self->count && memcmp(&self->keys[i], key, sizeof(PROPERTYKEY)) != 0)
        i++;
    if (i == MAX_VALUES)
        return E_OUTOFMEMORY;
    if (i == self->count)
        self->count++;
    self->keys[i] = *key;
    self->values[i] = *value->puuid;
    return S_OK;
}

static HRESULT Commit(PropertyStore *self)
{
    FILE *f = fopen(self->valuesPath, "w");
    if (!f)
        return E_FAIL;
    for (size_t i = 0; i < self->count; i++) {
        const char *name = NULL;
        for (size_t n = 0; n < PROPERTY_NAME_COUNT; n++)
            if (memcmp(&property_names[n].key, &self->keys[i], sizeof(PROPERTYKEY)) == 0)
                name = property_names[n].name;
        if (name) {
            fputs(name, f);
        } else {
            fprint_guid(f, &self->keys[i].fmtid);
            fprintf(f, ",%u", self->keys[i].pid);
        }
        fputc('=', f);
        fprint_guid(f, &self->values[i]);
        fputc('\n', f);
    }
    return fclose(f) == 0 ? S_OK : E_FAIL;
}

static const PropertyStoreVtbl PropertyStoreMethods = { QueryInterface, AddRef, Release, GetCount, GetAt, GetValue, SetValue, Commit };

EXPORT HRESULT SHGetPropertyStoreFromParsingName(const uint16_t *path, void *bindContext, int flags, const GUID *iid, void **store)
{
    (void)bindContext, (void)flags;
    *store = NULL;
    char *file = utf8_from_utf16(path);
    if (!file)
        return E_OUTOFMEMORY;
    struct stat st;
    if (stat(file, &st) != 0) {
        free(file);
        return HRESULT_FILE_NOT_FOUND;
    }
    PropertyStore *self = calloc(1, sizeof(PropertyStore));
    char *valuesPath = malloc(strlen(file) + sizeof(".properties"));
    if (!self || !valuesPath) {
        free(self);
        free(valuesPath);
        free(file);
        return E_OUTOFMEMORY;
    }
    self->vtbl = &PropertyStoreMethods;
    self->references = 1;
    self->valuesPath = strcat(strcpy(valuesPath, file), ".properties");
    free(file);
    HRESULT result = QueryInterface(self, iid, store);
    Release(self);
    return result;
}
