/*
 * Stand-in for propsys.dll on hosts that are not Windows, loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config. Only the entry points PropSysWrapper declares:
 * PSGetPropertyKeyFromName looks the canonical name up in the table of winapi.h and fails with
 * TYPE_E_ELEMENTNOTFOUND, as Windows does, for a name it does not know; InitPropVariantFromCLSID
 * makes a VT_CLSID value holding a copy of the CLSID.
 */
#include "winapi.h"

EXPORT HRESULT PSGetPropertyKeyFromName(const uint16_t *canonicalName, PROPERTYKEY *key)
{
    char *name = utf8_from_utf16(canonicalName);
    if (!name)
        return E_OUTOFMEMORY;
    HRESULT result = TYPE_E_ELEMENTNOTFOUND;
    for (size_t i = 0; i < PROPERTY_NAME_COUNT; i++) {
        if (strcmp(property_names[i].name, name) == 0) {
            *key = property_names[i].key;
            result = S_OK;
        }
    }
    free(name);
    return result;
}

EXPORT HRESULT InitPropVariantFromCLSID(const GUID *clsid, PROPVARIANT *value)
{
    memset(value, 0, sizeof(*value));
    value->puuid = malloc(sizeof(GUID));
    if (!value->puuid)
        return E_OUTOFMEMORY;
    *value->puuid = *clsid;
    value->vt = VT_CLSID;
    return S_OK;
}
