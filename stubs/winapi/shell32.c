/*
 * Stand-in for shell32.dll on hosts that are not Windows (loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config). It implements only the entry point PropSysWrapper declares:
 *   SHGetPropertyStoreFromParsingName: fails with HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND /
 *     ERROR_PATH_NOT_FOUND) for a missing file, otherwise returns a property store: a COM object
 *     (IUnknown + IPropertyStore vtable, which Mono's COM interop calls on Linux too).
 * The store keeps the values SetValue receives (VT_EMPTY removes one; VT_LPWSTR and VT_CLSID are
 * kept, other types are E_NOTIMPL) and Commit saves them beside the file, in "<file>.properties":
 * one line "<name>=<value>" per value, <name> being the canonical name from propkeys.h, or
 * "{fmtid},pid" for a key that has none; a CLSID is written "{XXXXXXXX-XXXX-...}", a string as is
 * with "\\", "\n" and "\r" escaped. Values already saved there are loaded when the store is opened.
 * Without GPS_READWRITE, SetValue and Commit fail with STG_E_ACCESSDENIED.
 */
#include <errno.h>
#include <stdio.h>
#include <sys/stat.h>
#include "propkeys.h"

/* IID_IUnknown {00000000-0000-0000-C000-000000000046} */
static const IID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
/* IID_IPropertyStore {886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99} */
static const IID IID_IPropertyStore = { 0x886D8EEB, 0x8CF2, 0x4446, { 0x8D, 0x02, 0xCD, 0xBA, 0x1D, 0xBD, 0xCF, 0x99 } };

typedef struct PropertyStore PropertyStore;

/* The IPropertyStore vtable, in its COM order */
typedef struct {
    HRESULT (*QueryInterface)(PropertyStore *self, const IID *riid, void **ppv);
    uint32_t (*AddRef)(PropertyStore *self);
    uint32_t (*Release)(PropertyStore *self);
    HRESULT (*GetCount)(PropertyStore *self, DWORD *count);
    HRESULT (*GetAt)(PropertyStore *self, DWORD index, PROPERTYKEY *key);
    HRESULT (*GetValue)(PropertyStore *self, const PROPERTYKEY *key, PROPVARIANT *value);
    HRESULT (*SetValue)(PropertyStore *self, const PROPERTYKEY *key, const PROPVARIANT *value);
    HRESULT (*Commit)(PropertyStore *self);
} PropertyStoreVtbl;

typedef struct {
    PROPERTYKEY key;
    VARTYPE vt;
    char *text; /* UTF-8 string, or the CLSID's text for VT_CLSID */
} StoredValue;

struct PropertyStore {
    const PropertyStoreVtbl *lpVtbl;
    uint32_t refs;
    int writable;
    char *valuesPath;
    StoredValue *values;
    size_t count;
    size_t capacity;
};

static StoredValue *find_value(PropertyStore *self, const PROPERTYKEY *key)
{
    for (size_t i = 0; i < self->count; i++)
        if (self->values[i].key.pid == key->pid && guid_equal(&self->values[i].key.fmtid, &key->fmtid))
            return &self->values[i];
    return NULL;
}

static void remove_value(PropertyStore *self, StoredValue *value)
{
    free(value->text);
    size_t index = (size_t)(value - self->values);
    memmove(value, value + 1, (self->count - index - 1) * sizeof(StoredValue));
    self->count--;
}

/* Takes ownership of text */
static HRESULT put_value(PropertyStore *self, const PROPERTYKEY *key, VARTYPE vt, char *text)
{
    StoredValue *existing = find_value(self, key);
    if (existing) {
        free(existing->text);
        existing->vt = vt;
        existing->text = text;
        return S_OK;
    }
    if (self->count == self->capacity) {
        size_t capacity = self->capacity ? self->capacity * 2 : 8;
        StoredValue *values = realloc(self->values, capacity * sizeof(StoredValue));
        if (!values) {
            free(text);
            return E_OUTOFMEMORY;
        }
        self->values = values;
        self->capacity = capacity;
    }
    self->values[self->count].key = *key;
    self->values[self->count].vt = vt;
    self->values[self->count].text = text;
    self->count++;
    return S_OK;
}

static void write_escaped(FILE *f, const char *text)
{
    for (const char *p = text; *p; p++) {
        if (*p == '\\')
            fputs("\\\\", f);
        else if (*p == '\n')
            fputs("\\n", f);
        else if (*p == '\r')
            fputs("\\r", f);
        else
            fputc(*p, f);
    }
}

static void unescape(char *text)
{
    char *o = text;
    for (char *p = text; *p; p++) {
        if (*p == '\\' && p[1]) {
            p++;
            *o++ = *p == 'n' ? '\n' : *p == 'r' ? '\r' : *p;
        } else {
            *o++ = *p;
        }
    }
    *o = 0;
}

/* Parses "<name>" or "{fmtid},pid" */
static int parse_key(const char *text, PROPERTYKEY *key)
{
    const PROPKEY_NAME *entry = propkey_find_by_name(text);
    if (entry) {
        *key = entry->key;
        return 1;
    }
    if (strlen(text) < GUID_TEXT_LENGTH + 2 || text[GUID_TEXT_LENGTH] != ',' || !text_to_guid(text, &key->fmtid))
        return 0;
    char *end;
    errno = 0;
    unsigned long pid = strtoul(text + GUID_TEXT_LENGTH + 1, &end, 10);
    if (errno || *end || pid > 0xFFFFFFFFul)
        return 0;
    key->pid = (DWORD)pid;
    return 1;
}

/* Loads the values a previous Commit saved; lines it cannot read are skipped */
static void load_values(PropertyStore *self)
{
    FILE *f = fopen(self->valuesPath, "r");
    if (!f)
        return;
    char *line = NULL;
    size_t size = 0;
    ssize_t length;
    while ((length = getline(&line, &size, f)) >= 0) {
        while (length > 0 && (line[length - 1] == '\n' || line[length - 1] == '\r'))
            line[--length] = 0;
        char *equals = strchr(line, '=');
        if (!equals)
            continue;
        *equals = 0;
        char *valueText = equals + 1;
        PROPERTYKEY key;
        if (!parse_key(line, &key))
            continue;
        GUID clsid;
        VARTYPE vt = VT_LPWSTR;
        if (strlen(valueText) == GUID_TEXT_LENGTH && text_to_guid(valueText, &clsid))
            vt = VT_CLSID;
        else
            unescape(valueText);
        char *text = strdup(valueText);
        if (text)
            put_value(self, &key, vt, text);
    }
    free(line);
    fclose(f);
}

static HRESULT PropertyStore_QueryInterface(PropertyStore *self, const IID *riid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    if (riid && (guid_equal(riid, &IID_IUnknown) || guid_equal(riid, &IID_IPropertyStore))) {
        self->lpVtbl->AddRef(self);
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}

static uint32_t PropertyStore_AddRef(PropertyStore *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t PropertyStore_Release(PropertyStore *self)
{
    uint32_t refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0) {
        for (size_t i = 0; i < self->count; i++)
            free(self->values[i].text);
        free(self->values);
        free(self->valuesPath);
        free(self);
    }
    return refs;
}

static HRESULT PropertyStore_GetCount(PropertyStore *self, DWORD *count)
{
    if (!count)
        return E_POINTER;
    *count = (DWORD)self->count;
    return S_OK;
}

static HRESULT PropertyStore_GetAt(PropertyStore *self, DWORD index, PROPERTYKEY *key)
{
    if (!key)
        return E_POINTER;
    if (index >= self->count) {
        memset(key, 0, sizeof(*key));
        return E_INVALIDARG;
    }
    *key = self->values[index].key;
    return S_OK;
}

static HRESULT PropertyStore_GetValue(PropertyStore *self, const PROPERTYKEY *key, PROPVARIANT *value)
{
    if (!key || !value)
        return E_POINTER;
    memset(value, 0, sizeof(*value));
    StoredValue *stored = find_value(self, key);
    if (!stored)
        return S_OK; /* VT_EMPTY */
    if (stored->vt == VT_CLSID) {
        CLSID *clsid = CoTaskMemAlloc(sizeof(CLSID));
        if (!clsid)
            return E_OUTOFMEMORY;
        text_to_guid(stored->text, clsid);
        value->u.puuid = clsid;
    } else {
        value->u.pwszVal = utf8_to_utf16(stored->text);
        if (!value->u.pwszVal)
            return E_OUTOFMEMORY;
    }
    value->vt = stored->vt;
    return S_OK;
}

static HRESULT PropertyStore_SetValue(PropertyStore *self, const PROPERTYKEY *key, const PROPVARIANT *value)
{
    if (!key || !value)
        return E_POINTER;
    if (!self->writable)
        return STG_E_ACCESSDENIED;

    char *text;
    switch (value->vt) {
    case VT_EMPTY: {
        StoredValue *stored = find_value(self, key);
        if (stored)
            remove_value(self, stored);
        return S_OK;
    }
    case VT_CLSID:
        if (!value->u.puuid)
            return E_INVALIDARG;
        text = malloc(GUID_TEXT_LENGTH + 1);
        if (!text)
            return E_OUTOFMEMORY;
        guid_to_text(value->u.puuid, text);
        break;
    case VT_LPWSTR:
        if (!value->u.pwszVal)
            return E_INVALIDARG;
        text = utf16_to_utf8(value->u.pwszVal);
        if (!text)
            return E_OUTOFMEMORY;
        break;
    default:
        return E_NOTIMPL;
    }
    return put_value(self, key, value->vt, text);
}

static HRESULT PropertyStore_Commit(PropertyStore *self)
{
    if (!self->writable)
        return STG_E_ACCESSDENIED;

    size_t length = strlen(self->valuesPath);
    char *temporaryPath = malloc(length + 5);
    if (!temporaryPath)
        return E_OUTOFMEMORY;
    memcpy(temporaryPath, self->valuesPath, length);
    memcpy(temporaryPath + length, ".tmp", 5);

    FILE *f = fopen(temporaryPath, "w");
    if (!f) {
        HRESULT hr = errno == EACCES || errno == EPERM || errno == EROFS ? STG_E_ACCESSDENIED : E_FAIL;
        free(temporaryPath);
        return hr;
    }
    for (size_t i = 0; i < self->count; i++) {
        const StoredValue *value = &self->values[i];
        const PROPKEY_NAME *entry = propkey_find_by_key(&value->key);
        if (entry) {
            fputs(entry->name, f);
        } else {
            char fmtid[GUID_TEXT_LENGTH + 1];
            guid_to_text(&value->key.fmtid, fmtid);
            fprintf(f, "%s,%u", fmtid, value->key.pid);
        }
        fputc('=', f);
        if (value->vt == VT_CLSID)
            fputs(value->text, f);
        else
            write_escaped(f, value->text);
        fputc('\n', f);
    }
    int failed = ferror(f);
    failed |= fclose(f) != 0;
    if (failed || rename(temporaryPath, self->valuesPath) != 0) {
        remove(temporaryPath);
        free(temporaryPath);
        return E_FAIL;
    }
    free(temporaryPath);
    return S_OK;
}

static const PropertyStoreVtbl propertyStoreVtbl = {
    PropertyStore_QueryInterface,
    PropertyStore_AddRef,
    PropertyStore_Release,
    PropertyStore_GetCount,
    PropertyStore_GetAt,
    PropertyStore_GetValue,
    PropertyStore_SetValue,
    PropertyStore_Commit,
};

WINAPI_EXPORT HRESULT SHGetPropertyStoreFromParsingName(const WCHAR *path, void *bindContext, int flags, const IID *riid, void **ppv)
{
    (void)bindContext;
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;
    if (!path || !path[0] || !riid)
        return E_INVALIDARG;
    if (!guid_equal(riid, &IID_IUnknown) && !guid_equal(riid, &IID_IPropertyStore))
        return E_NOINTERFACE;

    char *file = utf16_to_utf8(path);
    if (!file)
        return E_OUTOFMEMORY;
    struct stat st;
    if (stat(file, &st) != 0) {
        int e = errno;
        free(file);
        if (e == ENOENT)
            return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);
        if (e == ENOTDIR)
            return HRESULT_FROM_WIN32(ERROR_PATH_NOT_FOUND);
        if (e == EACCES || e == EPERM)
            return HRESULT_FROM_WIN32(ERROR_ACCESS_DENIED);
        return E_FAIL;
    }

    PropertyStore *store = calloc(1, sizeof(PropertyStore));
    size_t length = strlen(file);
    char *valuesPath = malloc(length + sizeof(".properties"));
    if (!store || !valuesPath) {
        free(store);
        free(valuesPath);
        free(file);
        return E_OUTOFMEMORY;
    }
    memcpy(valuesPath, file, length);
    memcpy(valuesPath + length, ".properties", sizeof(".properties"));
    free(file);

    store->lpVtbl = &propertyStoreVtbl;
    store->refs = 1;
    store->writable = (flags & GPS_READWRITE) != 0;
    store->valuesPath = valuesPath;
    load_values(store);
    *ppv = store;
    return S_OK;
}
