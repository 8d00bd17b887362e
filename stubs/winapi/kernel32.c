/*
 * Stand-in for kernel32.dll on hosts that are not Windows (loaded by Mono through the dllmap of
 * Intel.DSA.CommonCore.dll.config). It implements only the entry points Kernel32Wrapper declares:
 *   Wow64DisableWow64FsRedirection / Wow64RevertWow64FsRedirection: succeed (there is no WOW64
 *     file system redirection here);
 *   CreateFileW / GetFileInformationByHandle / CloseHandle: answered from the real file with
 *     open() and fstat(): st_nlink is the link count, a directory carries FILE_ATTRIBUTE_DIRECTORY,
 *     a symbolic link opened with FILE_FLAG_OPEN_REPARSE_POINT carries FILE_ATTRIBUTE_REPARSE_POINT.
 *     As on Windows, a directory opens only with FILE_FLAG_BACKUP_SEMANTICS. Share modes are ignored
 *     (Linux has no sharing locks). Failures return INVALID_HANDLE_VALUE / FALSE and leave a Win32
 *     error code where Marshal.GetLastWin32Error() reads it (errno, when SetLastError = true).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <libgen.h>
#include <pthread.h>
#include <sys/stat.h>
#include <unistd.h>
#include "winapi.h"

#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

#define GENERIC_READ      0x80000000u
#define GENERIC_WRITE     0x40000000u
#define GENERIC_ALL       0x10000000u
#define FILE_READ_DATA    0x00000001u
#define FILE_WRITE_DATA   0x00000002u
#define FILE_APPEND_DATA  0x00000004u

#define CREATE_NEW        1
#define CREATE_ALWAYS     2
#define OPEN_EXISTING     3
#define OPEN_ALWAYS       4
#define TRUNCATE_EXISTING 5

#define FILE_FLAG_BACKUP_SEMANTICS   0x02000000u
#define FILE_FLAG_OPEN_REPARSE_POINT 0x00200000u

#define FILE_ATTRIBUTE_READONLY      0x00000001u
#define FILE_ATTRIBUTE_DIRECTORY     0x00000010u
#define FILE_ATTRIBUTE_NORMAL        0x00000080u
#define FILE_ATTRIBUTE_REPARSE_POINT 0x00000400u

typedef struct {
    DWORD dwLowDateTime;
    DWORD dwHighDateTime;
} FILETIME;

typedef struct {
    DWORD dwFileAttributes;
    FILETIME ftCreationTime;
    FILETIME ftLastAccessTime;
    FILETIME ftLastWriteTime;
    DWORD dwVolumeSerialNumber;
    DWORD nFileSizeHigh;
    DWORD nFileSizeLow;
    DWORD nNumberOfLinks;
    DWORD nFileIndexHigh;
    DWORD nFileIndexLow;
} BY_HANDLE_FILE_INFORMATION;

/*
 * Open handles: a HANDLE is (index + 1) * 4 in this table, as Windows handles are multiples of 4,
 * so that a handle this stand-in did not give out is refused (ERROR_INVALID_HANDLE) without being
 * dereferenced.
 */
typedef struct {
    int used;
    int fd;
    DWORD extra_attributes; /* FILE_ATTRIBUTE_DIRECTORY for a link to a directory */
} FILE_HANDLE;

static FILE_HANDLE *handles;
static size_t handle_count;
static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;

static void set_last_error(DWORD error)
{
    errno = (int)error;
}

static DWORD win32_error_from_errno(int e)
{
    switch (e) {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES:
    case EPERM:
    case EROFS:
    case EISDIR: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case EMFILE:
    case ENFILE: return ERROR_TOO_MANY_OPEN_FILES;
    case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
    case EBUSY:
    case ETXTBSY: return ERROR_SHARING_VIOLATION;
    case ENAMETOOLONG: return ERROR_FILENAME_EXCED_RANGE;
    case ELOOP: return ERROR_CANT_RESOLVE_FILENAME;
    case EINVAL: return ERROR_INVALID_PARAMETER;
    default: return ERROR_GEN_FAILURE;
    }
}

/* ERROR_FILE_NOT_FOUND when only the last component is missing, ERROR_PATH_NOT_FOUND otherwise */
static DWORD not_found_error(const char *path)
{
    char *copy = strdup(path);
    if (!copy)
        return ERROR_NOT_ENOUGH_MEMORY;
    struct stat st;
    DWORD error = (stat(dirname(copy), &st) == 0 && S_ISDIR(st.st_mode)) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
    free(copy);
    return error;
}

static void to_filetime(const struct timespec *ts, FILETIME *ft)
{
    /* 100 ns intervals since 1601-01-01 */
    uint64_t t = (uint64_t)((int64_t)ts->tv_sec * 10000000LL + ts->tv_nsec / 100 + 116444736000000000LL);
    ft->dwLowDateTime = (DWORD)t;
    ft->dwHighDateTime = (DWORD)(t >> 32);
}

static HANDLE new_handle(int fd, DWORD extraAttributes)
{
    HANDLE result = INVALID_HANDLE_VALUE;
    pthread_mutex_lock(&handles_lock);
    size_t index = 0;
    while (index < handle_count && handles[index].used)
        index++;
    if (index == handle_count) {
        size_t count = handle_count ? handle_count * 2 : 16;
        FILE_HANDLE *grown = realloc(handles, count * sizeof(FILE_HANDLE));
        if (grown) {
            memset(grown + handle_count, 0, (count - handle_count) * sizeof(FILE_HANDLE));
            handles = grown;
            handle_count = count;
        }
    }
    if (index < handle_count) {
        handles[index].used = 1;
        handles[index].fd = fd;
        handles[index].extra_attributes = extraAttributes;
        result = (HANDLE)(uintptr_t)((index + 1) * 4);
    }
    pthread_mutex_unlock(&handles_lock);
    return result;
}

/* Copies the entry of an open handle (and frees it when closing); 0 for a handle not given out */
static int find_handle(HANDLE h, FILE_HANDLE *entry, int closing)
{
    uintptr_t value = (uintptr_t)h;
    int found = 0;
    pthread_mutex_lock(&handles_lock);
    if (value != 0 && value % 4 == 0 && value / 4 - 1 < handle_count && handles[value / 4 - 1].used) {
        *entry = handles[value / 4 - 1];
        if (closing)
            handles[value / 4 - 1].used = 0;
        found = 1;
    }
    pthread_mutex_unlock(&handles_lock);
    return found;
}

WINAPI_EXPORT BOOL Wow64DisableWow64FsRedirection(void **oldValue)
{
    if (oldValue)
        *oldValue = NULL;
    return TRUE;
}

WINAPI_EXPORT BOOL Wow64RevertWow64FsRedirection(void *oldValue)
{
    (void)oldValue;
    return TRUE;
}

WINAPI_EXPORT HANDLE CreateFileW(const WCHAR *fileName, DWORD desiredAccess, DWORD shareMode, void *securityAttributes,
                                 DWORD creationDisposition, DWORD flagsAndAttributes, HANDLE templateFile)
{
    (void)shareMode;
    (void)securityAttributes;
    (void)templateFile;

    if (!fileName) {
        set_last_error(ERROR_INVALID_PARAMETER);
        return INVALID_HANDLE_VALUE;
    }
    if (!fileName[0]) {
        set_last_error(ERROR_PATH_NOT_FOUND);
        return INVALID_HANDLE_VALUE;
    }

    char *path = utf16_to_utf8(fileName);
    if (!path) {
        set_last_error(ERROR_NOT_ENOUGH_MEMORY);
        return INVALID_HANDLE_VALUE;
    }

    DWORD error = 0;
    DWORD extraAttributes = 0;
    int noFollow = (flagsAndAttributes & FILE_FLAG_OPEN_REPARSE_POINT) != 0;
    int wantRead = (desiredAccess & (GENERIC_READ | GENERIC_ALL | FILE_READ_DATA)) != 0;
    int wantWrite = (desiredAccess & (GENERIC_WRITE | GENERIC_ALL | FILE_WRITE_DATA | FILE_APPEND_DATA)) != 0;
    int flags = O_CLOEXEC;
    struct stat st;
    int exists = (noFollow ? lstat(path, &st) : stat(path, &st)) == 0;

    if (!exists && errno != ENOENT) {
        error = win32_error_from_errno(errno);
        goto fail;
    }

    switch (creationDisposition) {
    case CREATE_NEW:
        if (exists) {
            error = ERROR_FILE_EXISTS;
            goto fail;
        }
        flags |= O_CREAT | O_EXCL;
        break;
    case CREATE_ALWAYS:
        flags |= O_CREAT | O_TRUNC;
        break;
    case OPEN_EXISTING:
        break;
    case OPEN_ALWAYS:
        flags |= O_CREAT;
        break;
    case TRUNCATE_EXISTING:
        flags |= O_TRUNC;
        break;
    default:
        error = ERROR_INVALID_PARAMETER;
        goto fail;
    }

    if (!exists && (creationDisposition == OPEN_EXISTING || creationDisposition == TRUNCATE_EXISTING)) {
        error = not_found_error(path);
        goto fail;
    }

    if (exists && S_ISDIR(st.st_mode)) {
        if (!(flagsAndAttributes & FILE_FLAG_BACKUP_SEMANTICS) || (flags & O_TRUNC)) {
            error = ERROR_ACCESS_DENIED;
            goto fail;
        }
        /* A directory cannot be opened for writing here: check the permission instead */
        if (wantWrite && access(path, W_OK) != 0) {
            error = win32_error_from_errno(errno);
            goto fail;
        }
        flags = (flags & O_CLOEXEC) | O_DIRECTORY | (wantRead ? O_RDONLY : O_PATH);
    } else if (exists && S_ISLNK(st.st_mode)) {
        /* The link itself (FILE_FLAG_OPEN_REPARSE_POINT) */
        struct stat target;
        if (stat(path, &target) == 0 && S_ISDIR(target.st_mode))
            extraAttributes = FILE_ATTRIBUTE_DIRECTORY;
        flags = (flags & O_CLOEXEC) | O_PATH | O_NOFOLLOW;
    } else {
        if (wantRead && wantWrite)
            flags |= O_RDWR;
        else if (wantWrite)
            flags |= O_WRONLY;
        else if (wantRead || (flags & (O_CREAT | O_TRUNC)))
            flags |= O_RDONLY;
        else
            flags |= O_PATH; /* attributes only */
        if (noFollow)
            flags |= O_NOFOLLOW;
    }

    int fd = open(path, flags, 0666);
    if (fd < 0) {
        error = errno == ENOENT ? not_found_error(path) : win32_error_from_errno(errno);
        goto fail;
    }

    HANDLE handle = new_handle(fd, extraAttributes);
    if (handle == INVALID_HANDLE_VALUE) {
        close(fd);
        error = ERROR_NOT_ENOUGH_MEMORY;
        goto fail;
    }
    free(path);
    return handle;

fail:
    free(path);
    set_last_error(error);
    return INVALID_HANDLE_VALUE;
}


WINAPI_EXPORT BOOL GetFileInformationByHandle(HANDLE h, BY_HANDLE_FILE_INFORMATION *info)
{
    FILE_HANDLE handle;
    if (!find_handle(h, &handle, 0)) {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    if (!info) {
        set_last_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }

    struct stat st;
    if (fstat(handle.fd, &st) != 0) {
        set_last_error(win32_error_from_errno(errno));
        return FALSE;
    }

    DWORD attributes = 0;
    if (S_ISDIR(st.st_mode))
        attributes |= FILE_ATTRIBUTE_DIRECTORY;
    else if (S_ISLNK(st.st_mode))
        attributes |= FILE_ATTRIBUTE_REPARSE_POINT | handle.extra_attributes;
    else if (!(st.st_mode & (S_IWUSR | S_IWGRP | S_IWOTH)))
        attributes |= FILE_ATTRIBUTE_READONLY;
    if (!attributes)
        attributes = FILE_ATTRIBUTE_NORMAL;

    memset(info, 0, sizeof(*info));
    info->dwFileAttributes = attributes;
    /* Linux stat has no creation time: the last status change stands in for it */
    to_filetime(&st.st_ctim, &info->ftCreationTime);
    to_filetime(&st.st_atim, &info->ftLastAccessTime);
    to_filetime(&st.st_mtim, &info->ftLastWriteTime);
    info->dwVolumeSerialNumber = (DWORD)st.st_dev;
    info->nFileSizeHigh = (DWORD)((uint64_t)st.st_size >> 32);
    info->nFileSizeLow = (DWORD)st.st_size;
    info->nNumberOfLinks = (DWORD)st.st_nlink;
    info->nFileIndexHigh = (DWORD)((uint64_t)st.st_ino >> 32);
    info->nFileIndexLow = (DWORD)st.st_ino;
    return TRUE;
}

WINAPI_EXPORT BOOL CloseHandle(HANDLE h)
{
    FILE_HANDLE handle;
    if (!find_handle(h, &handle, 1)) {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    close(handle.fd);
    return TRUE;
}
