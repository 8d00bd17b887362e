/*
 * Stand-in for the parts of the Windows SDK headers (windows.h, propidl.h, propsys.h) that the
 * kernel32.dll, propsys.dll and shell32.dll stand-ins of this folder need: Windows types, error
 * codes, and UTF-16 <-> UTF-8 conversion (Mono passes Unicode strings as UTF-16 on Linux too).
 * Built only on hosts that are not Windows; on Windows the real DLLs are used.
 */
#ifndef WINAPI_STANDIN_H
#define WINAPI_STANDIN_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WINAPI_EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef int32_t HRESULT;
typedef void *HANDLE;
typedef uint16_t WCHAR;
typedef uint16_t VARTYPE;

#define TRUE 1
#define FALSE 0

#define S_OK                    ((HRESULT)0x00000000)
#define E_NOTIMPL               ((HRESULT)0x80004001)
#define E_NOINTERFACE           ((HRESULT)0x80004002)
#define E_POINTER               ((HRESULT)0x80004003)
#define E_FAIL                  ((HRESULT)0x80004005)
#define E_OUTOFMEMORY           ((HRESULT)0x8007000E)
#define E_INVALIDARG            ((HRESULT)0x80070057)
#define STG_E_ACCESSDENIED      ((HRESULT)0x80030005)
#define TYPE_E_ELEMENTNOTFOUND  ((HRESULT)0x8002802B)
#define HRESULT_FROM_WIN32(x)   ((HRESULT)((x) <= 0 ? (x) : (((x) & 0x0000FFFF) | 0x80070000)))

#define ERROR_FILE_NOT_FOUND        2
#define ERROR_PATH_NOT_FOUND        3
#define ERROR_TOO_MANY_OPEN_FILES   4
#define ERROR_ACCESS_DENIED         5
#define ERROR_INVALID_HANDLE        6
#define ERROR_NOT_ENOUGH_MEMORY     8
#define ERROR_GEN_FAILURE           31
#define ERROR_SHARING_VIOLATION     32
#define ERROR_FILE_EXISTS           80
#define ERROR_INVALID_PARAMETER     87
#define ERROR_FILENAME_EXCED_RANGE  206
#define ERROR_CANT_RESOLVE_FILENAME 1921

typedef struct {
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef GUID IID;
typedef GUID CLSID;

typedef struct {
    GUID fmtid;
    DWORD pid;
} PROPERTYKEY;

#define VT_EMPTY  0
#define VT_LPWSTR 31
#define VT_CLSID  72

/* Same size and layout as the Windows PROPVARIANT (24 bytes on 64-bit, 16 on 32-bit) */
typedef struct {
    VARTYPE vt;
    uint16_t wReserved1;
    uint16_t wReserved2;
    uint16_t wReserved3;
    union {
        CLSID *puuid;
        WCHAR *pwszVal;
        struct {
            uint32_t cbSize;
            uint8_t *pBlobData;
        } blob;
    } u;
} PROPVARIANT;

/* GETPROPERTYSTOREFLAGS */
#define GPS_READWRITE 0x2

/* CoTaskMemAlloc: Mono's Marshal.FreeCoTaskMem frees with free() on Linux */
#define CoTaskMemAlloc malloc
#define CoTaskMemFree free

static inline int guid_equal(const GUID *a, const GUID *b)
{
    return memcmp(a, b, sizeof(GUID)) == 0;
}

/* UTF-16 (with surrogate pairs) to a malloc'd UTF-8 string; NULL when out of memory */
static inline char *utf16_to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    if (!out)
        return NULL;
    char *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        if (c < 0x80) {
            *o++ = (char)c;
        } else if (c < 0x800) {
            *o++ = (char)(0xC0 | (c >> 6));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | (c >> 12));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | (c >> 18));
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = 0;
    return out;
}

/* UTF-8 to a malloc'd (CoTaskMemAlloc) UTF-16 string; NULL when out of memory */
static inline WCHAR *utf8_to_utf16(const char *s)
{
    size_t n = strlen(s);
    WCHAR *out = CoTaskMemAlloc((n + 1) * sizeof(WCHAR));
    if (!out)
        return NULL;
    WCHAR *o = out;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c;
        int extra;
        if (*p < 0x80) {
            c = *p;
            extra = 0;
        } else if ((*p & 0xE0) == 0xC0) {
            c = *p & 0x1F;
            extra = 1;
        } else if ((*p & 0xF0) == 0xE0) {
            c = *p & 0x0F;
            extra = 2;
        } else if ((*p & 0xF8) == 0xF0) {
            c = *p & 0x07;
            extra = 3;
        } else {
            c = 0xFFFD;
            extra = 0;
        }
        p++;
        for (int k = 0; k < extra; k++) {
            if ((*p & 0xC0) != 0x80) {
                c = 0xFFFD;
                break;
            }
            c = (c << 6) | (*p++ & 0x3F);
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = (WCHAR)(0xD800 + (c >> 10));
            *o++ = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else {
            *o++ = (WCHAR)c;
        }
    }
    *o = 0;
    return out;
}

#endif
