/*
 * Stand-in for the Windows property schema (propkey.h and the registered property descriptions):
 * a small table of canonical System.* property names with their real format identifier and
 * property identifier, shared by the propsys.dll stand-in (PSGetPropertyKeyFromName) and the
 * shell32.dll stand-in (which writes the names of the values it saves). Also GUID text helpers.
 */
#ifndef WINAPI_STANDIN_PROPKEYS_H
#define WINAPI_STANDIN_PROPKEYS_H

#include <stdio.h>
#include "winapi.h"

typedef struct {
    const char *name;
    PROPERTYKEY key;
} PROPKEY_NAME;

/* FMTID_AppUserModel {9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3} */
#define FMTID_APPUSERMODEL { 0x9F4C2855, 0x9F79, 0x4B39, { 0xA8, 0xD0, 0xE1, 0xD4, 0x2D, 0xE1, 0xD5, 0xF3 } }
/* FMTID_SummaryInformation {F29F85E0-4FF9-1068-AB91-08002B27B3D9} */
#define FMTID_SUMMARYINFORMATION { 0xF29F85E0, 0x4FF9, 0x1068, { 0xAB, 0x91, 0x08, 0x00, 0x2B, 0x27, 0xB3, 0xD9 } }

static const PROPKEY_NAME propkey_names[] = {
    { "System.AppUserModel.RelaunchCommand",       { FMTID_APPUSERMODEL, 2 } },
    { "System.AppUserModel.ID",                    { FMTID_APPUSERMODEL, 5 } },
    { "System.AppUserModel.ToastActivatorCLSID",   { FMTID_APPUSERMODEL, 26 } },
    { "System.Title",                              { FMTID_SUMMARYINFORMATION, 2 } },
    { "System.Subject",                            { FMTID_SUMMARYINFORMATION, 3 } },
    { "System.Author",                             { FMTID_SUMMARYINFORMATION, 4 } },
    { "System.Comment",                            { FMTID_SUMMARYINFORMATION, 6 } },
};

#define PROPKEY_NAME_COUNT (sizeof(propkey_names) / sizeof(propkey_names[0]))

static inline const PROPKEY_NAME *propkey_find_by_name(const char *name)
{
    for (size_t i = 0; i < PROPKEY_NAME_COUNT; i++)
        if (strcmp(propkey_names[i].name, name) == 0)
            return &propkey_names[i];
    return NULL;
}

static inline const PROPKEY_NAME *propkey_find_by_key(const PROPERTYKEY *key)
{
    for (size_t i = 0; i < PROPKEY_NAME_COUNT; i++)
        if (propkey_names[i].key.pid == key->pid && guid_equal(&propkey_names[i].key.fmtid, &key->fmtid))
            return &propkey_names[i];
    return NULL;
}

#define GUID_TEXT_LENGTH 38

/* "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}" as StringFromGUID2 writes it; buf holds 39 chars */
static inline void guid_to_text(const GUID *g, char *buf)
{
    snprintf(buf, GUID_TEXT_LENGTH + 1, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}",
             g->Data1, g->Data2, g->Data3, g->Data4[0], g->Data4[1], g->Data4[2], g->Data4[3],
             g->Data4[4], g->Data4[5], g->Data4[6], g->Data4[7]);
}

static inline int hex_value(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    return -1;
}

/* Parses exactly GUID_TEXT_LENGTH characters of text in the form guid_to_text writes; 1 on success */
static inline int text_to_guid(const char *text, GUID *g)
{
    static const char *shape = "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}";
    uint8_t bytes[16];
    int nibble = 0;
    for (int i = 0; i < GUID_TEXT_LENGTH; i++) {
        if (shape[i] != 'X') {
            if (text[i] != shape[i])
                return 0;
            continue;
        }
        int v = hex_value(text[i]);
        if (v < 0)
            return 0;
        if (nibble % 2 == 0)
            bytes[nibble / 2] = (uint8_t)(v << 4);
        else
            bytes[nibble / 2] |= (uint8_t)v;
        nibble++;
    }
    g->Data1 = ((uint32_t)bytes[0] << 24) | ((uint32_t)bytes[1] << 16) | ((uint32_t)bytes[2] << 8) | bytes[3];
    g->Data2 = (uint16_t)((bytes[4] << 8) | bytes[5]);
    g->Data3 = (uint16_t)((bytes[6] << 8) | bytes[7]);
    memcpy(g->Data4, bytes + 8, 8);
    return 1;
}

#endif
