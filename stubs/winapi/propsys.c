/*
 * Stand-in for propsys.dll on hosts that are not Windows (loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config). It implements only the entry points PropSysWrapper declares:
 *   PSGetPropertyKeyFromName: looks the canonical name up in the small table of propkeys.h and
 *     fails with TYPE_E_ELEMENTNOTFOUND, as Windows does, for a name it does not know;
 *   InitPropVariantFromCLSID: a VT_CLSID PROPVARIANT holding a CoTaskMemAlloc'd copy of the CLSID.
 */
#include "propkeys.h"

WINAPI_EXPORT HRESULT PSGetPropertyKeyFromName(const WCHAR *canonicalName, PROPERTYKEY *key)
{
    if (!key)
        return E_POINTER;
    memset(key, 0, sizeof(*key));
    if (!canonicalName)
        return E_INVALIDARG;

    char *name = utf16_to_utf8(canonicalName);
    if (!name)
        return E_OUTOFMEMORY;
    const PROPKEY_NAME *entry = propkey_find_by_name(name);
    free(name);
    if (!entry)
        return TYPE_E_ELEMENTNOTFOUND;

    *key = entry->key;
    return S_OK;
}

WINAPI_EXPORT HRESULT InitPropVariantFromCLSID(const CLSID *clsid, PROPVARIANT *propvar)
{
    if (!clsid || !propvar)
        return E_INVALIDARG;
    memset(propvar, 0, sizeof(*propvar));

    CLSID *copy = CoTaskMemAlloc(sizeof(CLSID));
    if (!copy)
        return E_OUTOFMEMORY;
    *copy = *clsid;
    propvar->vt = VT_CLSID;
    propvar->u.puuid = copy;
    return S_OK;
}
