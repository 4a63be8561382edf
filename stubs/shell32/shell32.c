/*
 * Stand-in for Windows' shell32.dll on Linux: SHGetKnownFolderPath, which DriverManager calls
 * for the Downloads folder. Built into libshell32.so (see the README); Mono loads it for
 * [DllImport("shell32.dll")].
 *
 * Answers the Downloads folder id with this user's download folder (XDG_DOWNLOAD_DIR, else
 * $HOME/Downloads) as a UTF-16 string allocated with malloc, which Marshal.FreeCoTaskMem frees
 * under Mono. Any other folder id fails with E_INVALIDARG.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

typedef struct {
    uint32_t data1;
    uint16_t data2;
    uint16_t data3;
    uint8_t data4[8];
} GUID;

/* FOLDERID_Downloads: 374DE290-123F-4565-9164-39C4925E467B */
static const GUID folder_downloads = {
    0x374DE290, 0x123F, 0x4565, {0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B}};

/* Converts UTF-8 to a NUL-terminated UTF-16 string allocated with malloc. */
static uint16_t *utf8_to_utf16(const char *s)
{
    size_t n = strlen(s), i = 0, o = 0;
    uint16_t *out = malloc((n + 1) * sizeof(uint16_t));
    if (!out)
        return NULL;
    while (i < n) {
        unsigned char c = (unsigned char)s[i];
        uint32_t cp;
        int len = c < 0x80 ? 1 : (c >> 5) == 6 ? 2 : (c >> 4) == 14 ? 3 : 4;
        cp = len == 1 ? c : len == 2 ? c & 0x1F : len == 3 ? c & 0x0F : c & 0x07;
        for (int k = 1; k < len && i + k < n; k++)
            cp = (cp << 6) | ((unsigned char)s[i + k] & 0x3F);
        i += len;
        if (cp >= 0x10000) {
            cp -= 0x10000;
            out[o++] = (uint16_t)(0xD800 | (cp >> 10));
            out[o++] = (uint16_t)(0xDC00 | (cp & 0x3FF));
        } else {
            out[o++] = (uint16_t)cp;
        }
    }
    out[o] = 0;
    return out;
}

int32_t SHGetKnownFolderPath(const GUID *id, int32_t flags, void *token, uint16_t **path)
{
    const char *dir = getenv("XDG_DOWNLOAD_DIR");
    const char *home = getenv("HOME");
    char *joined = NULL;

    (void)flags;
    (void)token;
    *path = NULL;
    if (!id || memcmp(id, &folder_downloads, sizeof(GUID)) != 0)
        return E_INVALIDARG;
    if (!dir || !*dir) {
        if (!home || !*home)
            return E_FAIL;
        joined = malloc(strlen(home) + sizeof("/Downloads"));
        if (!joined)
            return E_FAIL;
        strcpy(joined, home);
        strcat(joined, "/Downloads");
        dir = joined;
    }
    *path = utf8_to_utf16(dir);
    free(joined);
    return *path ? S_OK : E_FAIL;
}
