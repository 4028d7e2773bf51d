/* Stand-in for the WIA service (wiaservc.dll) and two scanners, with the BSTRs of oleaut32.dll.
 * WIA is COM; here its few calls are plain functions named after the interface methods they
 * stand for (IWiaDevMgr2, IWiaItem2's property storage, IWiaTransfer::Download). A scan
 * delivers a generated page of the requested extent, BGR rows in bands with their progress; the
 * callback's S_FALSE cancels it. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define S_FALSE 1
#define E_INVALIDARG ((int32_t)0x80070057)
#define WIA_ERROR_INVALID_COMMAND ((int32_t)0x8021000B)

typedef int32_t (*TransferCallback)(int32_t percent, const uint8_t *rows, int32_t firstRow, int32_t rowCount, int32_t rowBytes);

static const struct Scanner {
    const char *id, *name, *vendor;
    int32_t capabilities, bedWidth, bedHeight;   /* FEED 1, FLAT 2, FILM_TPA 0x400; thousandths of an inch */
} scanners[] = {
    { "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0000", "CanoScan LiDE 220", "Canon", 0x2 | 0x400, 8500, 11700 },
    { "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0001", "Expression 12000XL", "Epson", 0x1 | 0x2, 12200, 17200 },
};

typedef struct {
    const struct Scanner *scanner;
    int32_t select, intent, xres, yres, xextent, yextent;
} Item;

static int manager;

/* A BSTR: its length in bytes before the characters. */
static uint16_t *bstr(const char *text)
{
    uint32_t n = (uint32_t)strlen(text);
    uint32_t *p = malloc(4 + 2 * (n + 1));
    uint16_t *s = (uint16_t *)(p + 1);
    *p = 2 * n;
    for (uint32_t i = 0; i <= n; i++)
        s[i] = (uint8_t)text[i];
    return s;
}

void SysFreeString(uint16_t *s)
{
    if (s)
        free((uint32_t *)s - 1);
}

int32_t WiaDevMgr2_Create(void **mgr)
{
    *mgr = &manager;
    return S_OK;
}

uint32_t WiaDevMgr2_Release(void *mgr) { return 0; }

int32_t WiaDevMgr2_EnumDeviceInfo(void *mgr, int32_t index, uint16_t **id, uint16_t **name)
{
    if (mgr != &manager)
        return E_INVALIDARG;
    if (index < 0 || index >= (int32_t)(sizeof scanners / sizeof *scanners))
        return S_FALSE;
    *id = bstr(scanners[index].id);
    *name = bstr(scanners[index].name);
    return S_OK;
}

int32_t WiaDevMgr2_CreateDevice(void *mgr, const uint16_t *id, Item **item)
{
    for (size_t i = 0; mgr == &manager && i < sizeof scanners / sizeof *scanners; i++) {
        size_t k = 0;
        while (scanners[i].id[k] && id[k] == (uint8_t)scanners[i].id[k])
            k++;
        if (!scanners[i].id[k] && !id[k]) {
            *item = calloc(1, sizeof **item);
            (*item)->scanner = &scanners[i];
            return S_OK;
        }
    }
    return E_INVALIDARG;
}

uint32_t WiaItem2_Release(Item *item)
{
    free(item);
    return 0;
}

int32_t WiaItem2_ReadPropertyString(Item *item, int32_t property, uint16_t **value)
{
    switch (property) {
    case 2: *value = bstr(item->scanner->id); return S_OK;
    case 3: *value = bstr(item->scanner->vendor); return S_OK;
    case 7: *value = bstr(item->scanner->name); return S_OK;
    }
    return E_INVALIDARG;
}

int32_t WiaItem2_ReadPropertyLong(Item *item, int32_t property, int32_t *value)
{
    switch (property) {
    case 3074: *value = item->scanner->bedWidth; return S_OK;
    case 3075: *value = item->scanner->bedHeight; return S_OK;
    case 3086: *value = item->scanner->capabilities; return S_OK;
    }
    return E_INVALIDARG;
}

int32_t WiaItem2_WritePropertyLong(Item *item, int32_t property, int32_t value)
{
    switch (property) {
    case 3088:
        if (!(value & item->scanner->capabilities))
            return E_INVALIDARG;
        item->select = value;
        return S_OK;
    case 6146:
        if (value & ~0xF)
            return E_INVALIDARG;
        item->intent = value;
        return S_OK;
    case 6147: item->xres = value; return value > 0 ? S_OK : E_INVALIDARG;
    case 6148: item->yres = value; return value > 0 ? S_OK : E_INVALIDARG;
    case 6151:
        if (value <= 0 || (int64_t)value * 1000 > (int64_t)item->scanner->bedWidth * item->xres + item->xres)
            return E_INVALIDARG;
        item->xextent = value;
        return S_OK;
    case 6152:
        if (value <= 0 || (int64_t)value * 1000 > (int64_t)item->scanner->bedHeight * item->yres + item->yres)
            return E_INVALIDARG;
        item->yextent = value;
        return S_OK;
    }
    return E_INVALIDARG;
}

/* The page: white paper, a block of dark lines of text and a blue band at the top; gray and
 * text intents give its luminance, text thresholded to black and white. */
static void page_pixel(const Item *item, int x, int y, uint8_t *bgr)
{
    int w = item->xextent, h = item->yextent, gray;
    uint8_t b = 255, g = 255, r = 255;
    if (y < h / 10)
        b = 200, g = 80, r = 40;
    else if (x > w / 10 && x < w * 9 / 10 && y > h / 5 && y < h * 4 / 5 && y % 12 < 6)
        b = g = r = 30;
    gray = (b * 29 + g * 150 + r * 77) >> 8;
    if (item->intent == 4)
        gray = gray < 128 ? 0 : 255;
    if (item->intent != 1)
        b = g = r = (uint8_t)gray;
    bgr[0] = b, bgr[1] = g, bgr[2] = r;
}

int32_t WiaTransfer_Download(Item *item, TransferCallback callback)
{
    enum { BAND = 32 };
    int32_t rowBytes = item->xextent * 3, result = S_OK;
    uint8_t *band;
    if (!item->select || !item->intent || !item->xextent || !item->yextent)
        return WIA_ERROR_INVALID_COMMAND;
    band = malloc((size_t)rowBytes * BAND);
    for (int y = 0; y < item->yextent && result == S_OK; y += BAND) {
        int rows = item->yextent - y < BAND ? item->yextent - y : BAND;
        for (int row = 0; row < rows; row++)
            for (int x = 0; x < item->xextent; x++)
                page_pixel(item, x, y + row, band + row * rowBytes + x * 3);
        if (callback((y + rows) * 100 / item->yextent, band, y, rows, rowBytes) != S_OK)
            result = S_FALSE;
    }
    free(band);
    return result;
}
