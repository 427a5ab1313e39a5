/* Stand-in for the DirectX11_LibJPG and DirectX11_LibPNG native texture plug-ins (built twice, once per name).
   Renderer: plain. PrepareTexture reads the real image's size from its header (JPEG SOF or PNG IHDR) and splits it
   into numTilesCols x numTilesRows tiles; render event 1 makes one GPU handle per tile; SetTextureToRemove plus
   render event 2 frees one. No pixels are decoded. Exports every function WindowsTexturePluginJPG/PNG import. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct Handle { int tile, width, height; struct Handle *next; } Handle;

static Handle *live;                /* every handle not yet freed */
static Handle **tiles;              /* handles of the current image's tiles */
static char *file;
static int cols = 1, rows = 1, tileW, tileH, initialised;
static int decoded, gpuReady, clear = 1;
static void *toRemove;

static int be16(const unsigned char *b) { return b[0] << 8 | b[1]; }

/* Width and height of a JPEG (first SOFn marker) or PNG (IHDR); 0 when the file is neither. */
static int image_size(const char *path, int *w, int *h)
{
    unsigned char b[24];
    FILE *f = fopen(path, "rb");
    *w = *h = 0;
    if (!f) return 0;
    int ok = 0;
    if (fread(b, 1, 2, f) == 2 && b[0] == 0x89 && b[1] == 'P') {
        if (fread(b + 2, 1, 22, f) == 22 && !memcmp(b + 12, "IHDR", 4)) {
            *w = be16(b + 16) << 16 | be16(b + 18);
            *h = be16(b + 20) << 16 | be16(b + 22);
            ok = 1;
        }
    } else if (b[0] == 0xFF && b[1] == 0xD8) {
        int c;
        while ((c = fgetc(f)) == 0xFF) {
            int m;
            while ((m = fgetc(f)) == 0xFF) ;
            if (m == EOF || m == 0xD9 || m == 0xDA) break;
            if (m == 0x01 || (m >= 0xD0 && m <= 0xD7)) continue;
            if (fread(b, 1, 2, f) != 2) break;
            int len = be16(b);
            if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
                if (fread(b, 1, 5, f) == 5) { *h = be16(b + 1); *w = be16(b + 3); ok = 1; }
                break;
            }
            if (len < 2 || fseek(f, len - 2, SEEK_CUR) != 0) break;
        }
    }
    fclose(f);
    return ok;
}

static void release_tiles(void)
{
    free(tiles);
    tiles = NULL;
    decoded = gpuReady = 0;
}

void Load(void)
{
    int w, h;
    if (!file) return;
    image_size(file, &w, &h);
    tileW = w / cols;
    tileH = h / rows;
    decoded = 1;
}

void PrepareTexture(const char *fileName, int mipmaps, int filter, int numTilesCols, int numTilesRows)
{
    (void)mipmaps; (void)filter;
    release_tiles();
    free(file);
    file = fileName ? strdup(fileName) : NULL;
    cols = numTilesCols > 0 ? numTilesCols : 1;
    rows = numTilesRows > 0 ? numTilesRows : 1;
    tileW = tileH = 0;
    Load();
}

static void create_gpu_tiles(void)
{
    if (!decoded || gpuReady) return;
    tiles = calloc((size_t)cols * rows, sizeof *tiles);
    for (int i = 0; tiles && i < cols * rows; i++) {
        Handle *t = malloc(sizeof *t);
        if (!t) break;
        t->tile = i; t->width = tileW; t->height = tileH; t->next = live;
        live = t;
        tiles[i] = t;
    }
    gpuReady = 1;
}

static void remove_pending(void)
{
    for (Handle **p = &live; *p; p = &(*p)->next) {
        if (*p == toRemove) {
            Handle *t = *p;
            *p = t->next;
            for (int i = 0; tiles && i < cols * rows; i++) if (tiles[i] == t) tiles[i] = NULL;
            free(t);
            break;
        }
    }
    toRemove = NULL;
    clear = 1;
}

static void OnRenderEvent(int eventID)
{
    if (eventID == 42) initialised = 1;
    else if (eventID == 1) create_gpu_tiles();
    else if (eventID == 2) remove_pending();
}

void *GetRenderEventFunc(void) { return (void *)OnRenderEvent; }
int Test(void) { return initialised; }
int CheckPNG(void) { return decoded; }
int CheckGPU(void) { return gpuReady; }
int CheckClear(void) { return clear; }
int GetTileWidth(void) { return tileW; }
int GetTileHeight(void) { return tileH; }
int getPreparedBitmapTileWidth(void) { return tileW; }
int getPreparedBitmapTileHeight(void) { return tileH; }

void *GetTextureHandle(int texId)
{
    return gpuReady && tiles && texId >= 0 && texId < cols * rows ? tiles[texId] : NULL;
}

void SetTextureToRemove(void *texId)
{
    toRemove = texId;
    clear = 0;
}

/* Drops the current image's tiles from the plug-in; textures already handed out keep their handles. */
void RemoveCurrentTexture(void)
{
    release_tiles();
    free(file);
    file = NULL;
}
