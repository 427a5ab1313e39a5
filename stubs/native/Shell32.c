/* Stand-in for Windows' Shell32 SHGetKnownFolderPath, as the project imports it (DllImport "Shell32.dll"; .NET on
   Linux loads it as libShell32.dll.so). Knows the Downloads folder: $THEVIEWER_DOWNLOADS_DIR, else $HOME/Downloads.
   The UTF-16 path is allocated with malloc, which is what Marshal.FreeCoTaskMem frees on Unix. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID FOLDERID_Downloads = { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } };

#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

/* UTF-8 to UTF-16 (surrogate pairs for code points above U+FFFF); returns a malloc'd, NUL-terminated string. */
static uint16_t *to_utf16(const char *s)
{
    size_t n = strlen(s), o = 0;
    uint16_t *out = malloc((n + 1) * sizeof(uint16_t));
    if (!out) return NULL;
    for (size_t i = 0; i < n;) {
        unsigned char c = (unsigned char)s[i];
        uint32_t cp; int len;
        if (c < 0x80) { cp = c; len = 1; }
        else if ((c & 0xE0) == 0xC0) { cp = c & 0x1F; len = 2; }
        else if ((c & 0xF0) == 0xE0) { cp = c & 0x0F; len = 3; }
        else { cp = c & 0x07; len = 4; }
        for (int k = 1; k < len && i + k < n; k++) cp = (cp << 6) | ((unsigned char)s[i + k] & 0x3F);
        i += len;
        if (cp >= 0x10000) { cp -= 0x10000; out[o++] = (uint16_t)(0xD800 | (cp >> 10)); out[o++] = (uint16_t)(0xDC00 | (cp & 0x3FF)); }
        else out[o++] = (uint16_t)cp;
    }
    out[o] = 0;
    return out;
}

int32_t SHGetKnownFolderPath(const GUID *rfid, uint32_t flags, void *token, uint16_t **path)
{
    (void)flags; (void)token;
    if (!path) return E_INVALIDARG;
    *path = NULL;
    if (!rfid || memcmp(rfid, &FOLDERID_Downloads, sizeof(GUID)) != 0) return E_INVALIDARG;
    const char *dir = getenv("THEVIEWER_DOWNLOADS_DIR");
    char buf[4096];
    if (!dir || !*dir) {
        const char *home = getenv("HOME");
        if (!home || !*home) return E_FAIL;
        strncpy(buf, home, sizeof buf - 11);
        buf[sizeof buf - 11] = 0;
        size_t l = strlen(buf);
        while (l > 1 && buf[l - 1] == '/') buf[--l] = 0;
        strcat(buf, "/Downloads");
        dir = buf;
    }
    *path = to_utf16(dir);
    return *path ? 0 : E_FAIL;
}
