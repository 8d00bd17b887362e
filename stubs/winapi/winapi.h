/*
 * Shared by the stand-ins for kernel32.dll, propsys.dll and shell32.dll on hosts that are not
 * Windows: the Win32 types they use, the conversion of the UTF-16 strings Mono passes, and the
 * small table of canonical property names (with their real format and property identifiers) that
 * stands in for the Windows property schema.
 */
#ifndef WINAPI_STANDIN_H
#define WINAPI_STANDIN_H

#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t HRESULT;
typedef uint32_t DWORD;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define HRESULT_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define TYPE_E_ELEMENTNOTFOUND ((HRESULT)0x8002802B)
#define VT_CLSID 72

typedef struct {
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    GUID fmtid;
    DWORD pid;
} PROPERTYKEY;

typedef struct {
    uint16_t vt;
    uint16_t reserved[3];
    GUID *puuid;
    int32_t more;
} PROPVARIANT;

typedef struct {
    const char *name;
    PROPERTYKEY key;
} PROPERTY_NAME;

#define FMTID_APPUSERMODEL { 0x9F4C2855, 0x9F79, 0x4B39, { 0xA8, 0xD0, 0xE1, 0xD4, 0x2D, 0xE1, 0xD5, 0xF3 } }
#define FMTID_SUMMARYINFORMATION { 0xF29F85E0, 0x4FF9, 0x1068, { 0xAB, 0x91, 0x08, 0x00, 0x2B, 0x27, 0xB3, 0xD9 } }

static const PROPERTY_NAME property_names[] = {
    { "System.AppUserModel.ID", { FMTID_APPUSERMODEL, 5 } },
    { "System.AppUserModel.ToastActivatorCLSID", { FMTID_APPUSERMODEL, 26 } },
    { "System.Title", { FMTID_SUMMARYINFORMATION, 2 } },
    { "System.Author", { FMTID_SUMMARYINFORMATION, 4 } },
};

#define PROPERTY_NAME_COUNT (sizeof(property_names) / sizeof(property_names[0]))

/* A UTF-8 copy of a UTF-16 string, to be freed by the caller */
static inline char *utf8_from_utf16(const uint16_t *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    char *result = malloc(length * 3 + 1), *out = result;
    if (!result)
        return NULL;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

/* {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} */
static inline void fprint_guid(FILE *f, const GUID *g)
{
    fprintf(f, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", g->Data1, g->Data2, g->Data3,
            g->Data4[0], g->Data4[1], g->Data4[2], g->Data4[3], g->Data4[4], g->Data4[5], g->Data4[6], g->Data4[7]);
}

#endif
