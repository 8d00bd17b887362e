/*
 * Stand-in for kernel32.dll on hosts that are not Windows, loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config. Only the entry points Kernel32Wrapper declares:
 * the WOW64 redirection pair succeeds (there is no redirection here); CreateFileW,
 * GetFileInformationByHandle and CloseHandle answer from the real file: a handle is an open()
 * descriptor, fstat() gives the link count and the directory attribute, and a symbolic link opened
 * with FILE_FLAG_OPEN_REPARSE_POINT is a reparse point. Failures leave errno for GetLastWin32Error.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <sys/stat.h>
#include <unistd.h>
#include "winapi.h"

#define FILE_FLAG_OPEN_REPARSE_POINT 0x00200000u
#define FILE_ATTRIBUTE_DIRECTORY 0x00000010u
#define FILE_ATTRIBUTE_NORMAL 0x00000080u
#define FILE_ATTRIBUTE_REPARSE_POINT 0x00000400u

typedef struct {
    DWORD dwFileAttributes;
    DWORD times[6];
    DWORD dwVolumeSerialNumber;
    DWORD nFileSizeHigh;
    DWORD nFileSizeLow;
    DWORD nNumberOfLinks;
    DWORD nFileIndexHigh;
    DWORD nFileIndexLow;
} BY_HANDLE_FILE_INFORMATION;

EXPORT int Wow64DisableWow64FsRedirection(void **oldValue)
{
    *oldValue = NULL;
    return 1;
}

EXPORT int Wow64RevertWow64FsRedirection(void *oldValue)
{
    (void)oldValue;
    return 1;
}

EXPORT intptr_t CreateFileW(const uint16_t *fileName, DWORD access, DWORD shareMode, void *security,
                            DWORD disposition, DWORD flags, void *templateFile)
{
    (void)access, (void)shareMode, (void)security, (void)disposition, (void)templateFile;
    char *path = utf8_from_utf16(fileName);
    if (!path)
        return -1;
    /* O_PATH opens files and directories alike; with O_NOFOLLOW a symbolic link itself */
    int fd = open(path, O_PATH | ((flags & FILE_FLAG_OPEN_REPARSE_POINT) ? O_NOFOLLOW : 0));
    free(path);
    return fd;
}

EXPORT int GetFileInformationByHandle(intptr_t handle, BY_HANDLE_FILE_INFORMATION *info)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0)
        return 0;
    memset(info, 0, sizeof(*info));
    info->dwFileAttributes = S_ISDIR(st.st_mode) ? FILE_ATTRIBUTE_DIRECTORY
                           : S_ISLNK(st.st_mode) ? FILE_ATTRIBUTE_REPARSE_POINT : FILE_ATTRIBUTE_NORMAL;
    info->dwVolumeSerialNumber = (DWORD)st.st_dev;
    info->nFileSizeHigh = (DWORD)((uint64_t)st.st_size >> 32);
    info->nFileSizeLow = (DWORD)st.st_size;
    info->nNumberOfLinks = (DWORD)st.st_nlink;
    info->nFileIndexHigh = (DWORD)((uint64_t)st.st_ino >> 32);
    info->nFileIndexLow = (DWORD)st.st_ino;
    return 1;
}

EXPORT int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
