/*
 * Stand-in for the six Windows API functions that VelriRen.PSA.Common calls, for Mono on Linux:
 * gdi32 AddFontMemResourceEx, kernel32 CreateProcess, user32 WaitForInputIdle and wininet
 * FindFirstUrlCacheEntryA, FindNextUrlCacheEntryA, DeleteUrlCacheEntryA.
 * VelriRen.PSA.Common.dll.config maps those libraries here. Errors are reported through errno,
 * which Mono's SetLastError reads. The URL cache is a text file, one URL a line, named by the
 * environment variable URLCACHE_FILE (unset or missing file: an empty cache).
 */
#include <errno.h>
#include <spawn.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define WAIT_FAILED 0xFFFFFFFFu

extern char **environ;

/* gdi32: libgdiplus already holds the font through PrivateFontCollection. */
void *AddFontMemResourceEx(void *pbFont, uint32_t cbFont, void *pdv, uint32_t *pcFonts)
{
    const unsigned char *font = pbFont;
    (void)pdv;
    if (font == NULL || cbFont < 12)
        return NULL;
    if (pcFonts != NULL)
        *pcFonts = memcmp(font, "ttcf", 4) == 0
            ? (uint32_t)font[8] << 24 | (uint32_t)font[9] << 16 | (uint32_t)font[10] << 8 | font[11]
            : 1;
    return pbFont;
}

/* kernel32 */
typedef struct
{
    void *hProcess;
    void *hThread;
    uint32_t dwProcessId;
    uint32_t dwThreadId;
} PROCESS_INFORMATION;

/* Splits a command line the Windows way: spaces separate arguments, double quotes group and are dropped. */
static char **split_command_line(const char *commandLine)
{
    size_t length = strlen(commandLine);
    char **argv = calloc(length / 2 + 2, sizeof(char *));
    char *buffer = malloc(length + 1);
    size_t argc = 0;
    int quoted = 0;
    const char *p = commandLine;
    char *out = buffer;

    while (*p)
    {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        argv[argc++] = out;
        for (; *p && (quoted || (*p != ' ' && *p != '\t')); p++)
        {
            if (*p == '"')
                quoted = !quoted;
            else
                *out++ = *p;
        }
        *out++ = '\0';
    }
    argv[argc] = NULL;
    if (argc == 0)
        free(buffer);
    return argv;
}

int CreateProcess(const char *lpApplicationName, const char *lpCommandLine, void *lpProcessAttributes,
                  void *lpThreadAttributes, int bInheritHandles, uint32_t dwCreationFlags, void *lpEnvironment,
                  const char *lpCurrentDirectory, void *lpStartupInfo, PROCESS_INFORMATION *lpProcessInformation)
{
    char **argv = split_command_line(lpCommandLine ? lpCommandLine : "");
    const char *program = lpApplicationName ? lpApplicationName : argv[0];
    pid_t pid = 0;
    int error = program ? posix_spawnp(&pid, program, NULL, NULL, argv, environ) : ENOENT;

    (void)lpProcessAttributes; (void)lpThreadAttributes; (void)bInheritHandles; (void)dwCreationFlags;
    (void)lpEnvironment; (void)lpCurrentDirectory; (void)lpStartupInfo;
    if (argv[0])
        free(argv[0]);
    free(argv);
    memset(lpProcessInformation, 0, sizeof(*lpProcessInformation));
    if (error != 0)
    {
        errno = error;
        return 0;
    }
    lpProcessInformation->hProcess = (void *)(intptr_t)pid;
    lpProcessInformation->dwProcessId = (uint32_t)pid;
    return 1;
}

/* user32 */
uint32_t WaitForInputIdle(void *hProcess, uint32_t dwMilliseconds)
{
    pid_t pid = (pid_t)(intptr_t)hProcess;
    (void)dwMilliseconds;
    return pid > 0 && (kill(pid, 0) == 0 || errno == EPERM) ? 0 : WAIT_FAILED;
}

/* wininet */
typedef struct
{
    uint32_t dwLowDateTime;
    uint32_t dwHighDateTime;
} FILETIME;

typedef struct
{
    uint32_t dwStructSize;
    char *lpszSourceUrlName;
    char *lpszLocalFileName;
    uint32_t CacheEntryType;
    uint32_t dwUseCount;
    uint32_t dwHitRate;
    uint32_t dwSizeLow;
    uint32_t dwSizeHigh;
    FILETIME LastModifiedTime;
    FILETIME ExpireTime;
    FILETIME LastAccessTime;
    FILETIME LastSyncTime;
    void *lpHeaderInfo;
    uint32_t dwHeaderInfoSize;
    char *lpszFileExtension;
    uint32_t dwReserved;
    uint32_t dwExemptDelta;
} INTERNET_CACHE_ENTRY_INFOA;

typedef struct
{
    char **urls;
    size_t count;
    size_t next;
} URL_CACHE_FIND;

/* Reads the cache file's URLs; count is 0 when there is no file. */
static char **read_cache(size_t *count)
{
    const char *path = getenv("URLCACHE_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char **urls = NULL;
    char *line = NULL;
    size_t size = 0;
    ssize_t read;

    *count = 0;
    if (!file)
        return NULL;
    while ((read = getline(&line, &size, file)) != -1)
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (!line[0])
            continue;
        urls = realloc(urls, (*count + 1) * sizeof(char *));
        urls[(*count)++] = strdup(line);
    }
    free(line);
    fclose(file);
    return urls;
}

static void free_cache(char **urls, size_t count)
{
    for (size_t i = 0; i < count; i++)
        free(urls[i]);
    free(urls);
}

/* Lays out the entry for url in buffer, the URL string stored after the struct; 0 with error 122 when buffer is too small. */
static int fill_entry(const char *url, void *buffer, uint32_t *size)
{
    uint32_t needed = (uint32_t)(sizeof(INTERNET_CACHE_ENTRY_INFOA) + strlen(url) + 1);
    INTERNET_CACHE_ENTRY_INFOA *entry = buffer;

    if (buffer == NULL || *size < needed)
    {
        *size = needed;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(entry, 0, sizeof(*entry));
    entry->dwStructSize = sizeof(*entry);
    entry->lpszSourceUrlName = (char *)(entry + 1);
    strcpy(entry->lpszSourceUrlName, url);
    *size = needed;
    return 1;
}

void *FindFirstUrlCacheEntryA(const char *lpszUrlSearchPattern, void *lpFirstCacheEntryInfo, uint32_t *lpdwFirstCacheEntryInfoBufferSize)
{
    URL_CACHE_FIND *find = calloc(1, sizeof(URL_CACHE_FIND));
    (void)lpszUrlSearchPattern;

    find->urls = read_cache(&find->count);
    if (find->count == 0 || !fill_entry(find->urls[0], lpFirstCacheEntryInfo, lpdwFirstCacheEntryInfoBufferSize))
    {
        int error = find->count == 0 ? ERROR_NO_MORE_ITEMS : ERROR_INSUFFICIENT_BUFFER;
        free_cache(find->urls, find->count);
        free(find);
        errno = error;
        return NULL;
    }
    find->next = 1;
    return find;
}

int FindNextUrlCacheEntryA(void *hEnumHandle, void *lpNextCacheEntryInfo, uint32_t *lpdwNextCacheEntryInfoBufferSize)
{
    URL_CACHE_FIND *find = hEnumHandle;

    if (find == NULL || find->next >= find->count)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    if (!fill_entry(find->urls[find->next], lpNextCacheEntryInfo, lpdwNextCacheEntryInfoBufferSize))
        return 0;
    find->next++;
    return 1;
}

int DeleteUrlCacheEntryA(const char *lpszUrlName)
{
    size_t count;
    char **urls = read_cache(&count);
    const char *path = getenv("URLCACHE_FILE");
    int found = 0;
    FILE *file;

    for (size_t i = 0; i < count; i++)
        found |= strcmp(urls[i], lpszUrlName) == 0;
    if (found && (file = fopen(path, "w")) != NULL)
    {
        for (size_t i = 0; i < count; i++)
            if (strcmp(urls[i], lpszUrlName) != 0)
                fprintf(file, "%s\n", urls[i]);
        fclose(file);
    }
    free_cache(urls, count);
    if (!found)
        errno = ERROR_FILE_NOT_FOUND;
    return found;
}
