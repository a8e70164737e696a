/*
 * Stand-in for the vendor's AHid.dll (USB HID library) and for the UsbPod radio dongle behind it
 * (VID 0483, PID A02A, 64-byte reports), with the radio peripherals and the panel it reaches.
 * It exports the functions ClsUsbPod imports, with the same signatures, and kernel32's
 * LoadLibrary, so ClsUsbPod constructs unchanged on Linux. The dongle follows the report protocol
 * ClsUsbPod speaks: 0x24 radio setup, 0x21 send-and-answer on the radio, 0x61 on the cable
 * (USART), 0x72/0x71 proxy reader. A peripheral answers the setup at the system id held in bytes
 * 0..1 of its own programming, so a FastSync that rewrites them moves it.
 * AHid_init refuses every key with the licence error; only AHidSim_acceptLicence, which only a
 * test calls, makes it accept. The AHidSim_* functions set up the simulated radio world.
 */
#include <stdint.h>
#include <string.h>
#include <pthread.h>

#define AHID_OK 0
#define AHID_NOT_LISTED 3
#define AHID_NOT_INITIALIZED 5
#define AHID_LICENCE_ERROR 6
#define AHID_WRONG_PARAM 8
#define REPORT 64
#define OUT_HANDLE 1
#define IN_HANDLE 2

typedef struct { int used, family, type; uint8_t prog[1024]; int len; uint32_t sent, unconfirmed; } Device;
typedef struct {
    int used, rxtx, model, nTerm, nSir, imageLen; uint16_t id; uint32_t visionMask, starMask;
    uint8_t sirenModels[8], image[16384], wlink[2560 + 80 + 320 + 10], term[16][1024], siren[8][256];
    uint8_t rtc[7], crypto[160]; char code[16];
} Panel;
typedef struct { uint8_t *p; int len; } Block;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int licensed, initialized, wiredLogged;
static Device devices[8];
static Panel panel;
static Device *linkDev;
static Panel *linkPanel;
static uint8_t reply[REPORT];
static int replyReady;
static uint32_t proxyTag;
/* The blocks the linked unit sends (on each 0xBB) or takes (one per data packet) next. */
static Block blocks[48];
static int nBlocks, cur, off, sending, taking, termDone;

static void addBlock(uint8_t *p, int len) { if (len > 0) { blocks[nBlocks].p = p; blocks[nBlocks++].len = len; } }
static void clearBlocks(void) { nBlocks = cur = off = sending = taking = 0; }
static void be32(uint8_t *d, uint32_t v) { d[0] = v >> 24; d[1] = v >> 16; d[2] = v >> 8; d[3] = v; }

/* The header a unit answers 0xA1/0xA2 with: byte 2 is its type, 0 when nothing answered. */
static void header(uint8_t *r)
{
    r[0] = 0x10;
    r[1] = 1;
    if (linkDev) {
        r[2] = linkDev->type; r[3] = 1; r[5] = 1;
        r[8] = 0x0B; r[9] = 0xB8; /* 3000 mV */
        memcpy(r + 16, &linkDev->sent, 4);
        memcpy(r + 20, &linkDev->unconfirmed, 4);
    } else {
        r[2] = panel.model; r[3] = 1; r[7] = panel.nTerm; be32(r + 8, panel.visionMask);
        r[12] = panel.nSir; be32(r + 13, panel.starMask); memcpy(r + 36, panel.sirenModels, 8);
    }
}

static void terminalBlocks(void)
{
    for (int i = 0; i < panel.nTerm; i++) {
        if (panel.visionMask & (1u << i)) addBlock(panel.term[i], 128);
        else if (panel.starMask & (1u << i)) addBlock(panel.term[i], 1024);
    }
    termDone = 1;
}

static void sirenBlocks(void)
{
    for (int i = 0; i < panel.nSir && i < 8; i++) addBlock(panel.siren[i], panel.sirenModels[i] ? 256 : 32);
}

/* One send-and-answer request (radio or cable) to the linked unit. */
static void unitRequest(uint8_t *r, const uint8_t *d, int n)
{
    if (taking) {
        /* A data packet: stored in the current block. */
        int c = n < blocks[cur].len - off ? n : blocks[cur].len - off;
        memcpy(blocks[cur].p + off, d, c);
        off += c;
        if (off == blocks[cur].len) { cur++; off = 0; }
        if (cur == nBlocks) clearBlocks();
        r[0] = n;
        return;
    }
    if (!linkDev && !linkPanel) return; /* nobody answers: all zeros */
    if (linkDev) linkDev->sent++;
    switch (d[0]) {
    case 0xBB: /* continue: the next chunk of what the unit sends */
        if (!sending) return;
        {
            int c = blocks[cur].len - off < 48 ? blocks[cur].len - off : 48;
            r[0] = (c + 15) & ~15;
            memcpy(r + 1, blocks[cur].p + off, c);
            off += c;
            if (off == blocks[cur].len) { cur++; off = 0; }
            if (cur == nBlocks) clearBlocks();
        }
        return;
    case 0xA1: case 0xA2:
        header(r);
        clearBlocks();
        termDone = 0;
        if (linkDev) addBlock(linkDev->prog, linkDev->len);
        else if (d[0] == 0xA2 && panel.rxtx) addBlock(panel.image, panel.imageLen);
        else {
            addBlock(panel.image, 16384);
            if (!panel.rxtx) { addBlock(panel.wlink, 2560); addBlock(panel.wlink + 2560, 80); }
            if (!panel.rxtx && d[0] == 0xA1) { addBlock(panel.wlink + 2640, 320); addBlock(panel.wlink + 2960, 10); }
        }
        if (d[0] == 0xA1) sending = 1; else taking = 1;
        return;
    case 0x02: case 0x03: /* the panel's terminals, then its sirens */
        if (!linkPanel) return;
        clearBlocks();
        if (!termDone && panel.nTerm && (d[0] == 0x02 || (panel.visionMask | panel.starMask))) terminalBlocks();
        else sirenBlocks();
        if (d[0] == 0x02) sending = 1; else taking = 1;
        r[0] = 0x10;
        return;
    case 0xA3: /* crypto synchro reset: the unit takes the new synchro words */
        header(r);
        clearBlocks();
        if (linkPanel) { addBlock(panel.crypto, sizeof panel.crypto); taking = 1; }
        return;
    case 0xA4: /* clock read: hours..year at bytes 5..11 */
        r[0] = 0x10; r[2] = 1;
        if (linkPanel) memcpy(r + 5, panel.rtc, 7);
        return;
    case 0xA5: /* clock write: hours, minutes, seconds, day, month, year */
        if (linkPanel && n >= 7) {
            memcpy(panel.rtc, d + 1, 3);
            memcpy(panel.rtc + 4, d + 4, 3);
        }
        r[0] = 0x10; r[2] = 1;
        return;
    case 0xA6:
        r[0] = 0x10;
        linkDev = NULL; linkPanel = NULL;
        clearBlocks();
        return;
    case 0xA7:
        if (linkDev) { linkDev->sent = 0; linkDev->unconfirmed = 0; }
        header(r);
        return;
    }
}

static void process(const uint8_t *b)
{
    uint8_t *r = reply;
    memset(r, 0, REPORT);
    replyReady = 1;
    switch (b[0]) {
    case 0x24: { /* radio setup: the dongle answers its version and links to whoever answers */
        uint16_t id = b[3] | b[4] << 8, code = b[5] | b[6] << 8;
        int addressed = b[13];
        linkDev = NULL; linkPanel = NULL; clearBlocks();
        if (code == 0 && panel.used && panel.id == id && addressed == 1) linkPanel = &panel;
        for (int i = 0; code == 512 && i < 8; i++) {
            Device *d = &devices[i];
            if (d->used && d->family == addressed && (d->prog[0] | d->prog[1] << 8) == id) linkDev = d;
        }
        r[0] = 2; r[1] = 1; r[2] = 0x10; r[3] = 0x02;
        return;
    }
    case 0x21:
        unitRequest(r, b + 3, b[1]);
        return;
    case 0x61: /* cable: the access request with the user code, then the panel's requests */
        if (b[3] == 1 && !taking) {
            wiredLogged = panel.used && b[1] - 1 == (int)strlen(panel.code) && !memcmp(b + 4, panel.code, b[1] - 1);
            linkDev = NULL; linkPanel = wiredLogged ? &panel : NULL; clearBlocks();
            r[0] = wiredLogged ? 1 : 0;
        } else if (wiredLogged) unitRequest(r, b + 3, b[1]);
        return;
    case 0x72: /* enter proxy reading */
        r[0] = 1;
        return;
    case 0x71: /* read proxy: the tag at bytes 6..9, 0 while none is near */
        r[0] = 1;
        be32(r + 6, proxyTag);
        return;
    }
}

/* ---- the library's functions ---- */
/* kernel32's LoadLibrary: ClsUsbPod asks for <cwd>/x64/ahid.dll; this library is that module. */
static int module;
void *LoadLibraryW(const uint16_t *path) { (void)path; return &module; }
void *LoadLibrary(const uint16_t *path) { return LoadLibraryW(path); }

int AHid_init(const uint8_t *licence)
{
    (void)licence;
    pthread_mutex_lock(&lock);
    initialized = licensed;
    pthread_mutex_unlock(&lock);
    return licensed ? AHID_OK : AHID_LICENCE_ERROR;
}

int AHid_register(int *handle, int vid, int pid, int mi, int reportId, int reportSize, int reportType)
{
    (void)mi; (void)reportId;
    if (!initialized) return AHID_NOT_INITIALIZED;
    if (reportSize != REPORT || reportType < 0 || reportType > 1) return AHID_WRONG_PARAM;
    if (vid != 0x483 || pid != 0xA02A) return AHID_NOT_LISTED;
    *handle = reportType == 1 ? OUT_HANDLE : IN_HANDLE;
    return AHID_OK;
}

int AHid_deregister(int *handle) { *handle = 0; return initialized ? AHID_OK : AHID_NOT_INITIALIZED; }

int AHid_find(int handle)
{
    if (!initialized) return AHID_NOT_INITIALIZED;
    return handle == OUT_HANDLE || handle == IN_HANDLE ? AHID_OK : AHID_NOT_LISTED;
}

int AHid_write(int handle, const uint8_t *buffer, int bytesToWrite, int *bytesWritten)
{
    if (!initialized) return AHID_NOT_INITIALIZED;
    if (handle != OUT_HANDLE || bytesToWrite != REPORT) return AHID_WRONG_PARAM;
    pthread_mutex_lock(&lock);
    process(buffer);
    pthread_mutex_unlock(&lock);
    *bytesWritten = bytesToWrite;
    return AHID_OK;
}

int AHid_read(int handle, uint8_t *buffer, int bytesToRead, int *bytesRead)
{
    if (!initialized) return AHID_NOT_INITIALIZED;
    if (handle != IN_HANDLE || bytesToRead < REPORT) return AHID_WRONG_PARAM;
    pthread_mutex_lock(&lock);
    *bytesRead = 0;
    if (replyReady) { memcpy(buffer, reply, REPORT); *bytesRead = REPORT; replyReady = 0; }
    pthread_mutex_unlock(&lock);
    return AHID_OK;
}

static int text(uint8_t *buffer, int size, const char *s, int *n)
{
    int len = (int)strlen(s) + 1;
    if (!buffer || size < len) return AHID_WRONG_PARAM;
    memcpy(buffer, s, len);
    if (n) *n = len;
    return AHID_OK;
}

int AHid_identify(int handle, uint8_t *buffer, int bufferSize, int *bytesProcessed)
{
    if (!initialized) return AHID_NOT_INITIALIZED;
    if (handle != OUT_HANDLE && handle != IN_HANDLE) return AHID_NOT_LISTED;
    return text(buffer, bufferSize, "UsbPod 0483:A02A (stand-in)", bytesProcessed);
}

int AHid_info(uint8_t *buffer1, int bufferSize1, uint8_t *buffer2, int bufferSize2)
{
    (void)buffer2; (void)bufferSize2;
    if (!initialized) return AHID_NOT_INITIALIZED;
    return text(buffer1, bufferSize1, "AHid stand-in", NULL);
}

/* ---- set-up of the simulated world (tests only) ---- */
void AHidSim_reset(void)
{
    pthread_mutex_lock(&lock);
    licensed = initialized = wiredLogged = 0;
    memset(devices, 0, sizeof devices);
    memset(&panel, 0, sizeof panel);
    linkDev = NULL; linkPanel = NULL; replyReady = 0; proxyTag = 0;
    clearBlocks();
    pthread_mutex_unlock(&lock);
}

void AHidSim_acceptLicence(void) { licensed = 1; }

/* A radio peripheral of the given family (UsbPodDeviceAddressed) and type, with its programming
   (48 bytes, 1024 for type 0x11); bytes 0..1 hold its system id, 2..3 its own id. */
void AHidSim_addDevice(int family, int type, const uint8_t *prog, int len)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 8; i++) {
        Device *d = &devices[i];
        if (d->used) continue;
        d->used = 1; d->family = family; d->type = type;
        d->len = len > 1024 ? 1024 : len;
        memcpy(d->prog, prog, d->len);
        break;
    }
    pthread_mutex_unlock(&lock);
}

/* The panel at system id `id`: a control panel, or (rxtx) a unit that holds only its image. */
void AHidSim_setPanel(int id, int rxtx, int model, const uint8_t *image, int imageLen, int nTerm,
                      uint32_t visionMask, uint32_t starMask, int nSir, const uint8_t *sirenModels, const char *code)
{
    pthread_mutex_lock(&lock);
    memset(&panel, 0, sizeof panel);
    panel.used = 1; panel.id = id; panel.rxtx = rxtx; panel.model = model;
    panel.imageLen = imageLen > 16384 ? 16384 : imageLen;
    memcpy(panel.image, image, panel.imageLen);
    panel.nTerm = nTerm > 16 ? 16 : nTerm; panel.visionMask = visionMask; panel.starMask = starMask;
    panel.nSir = nSir > 8 ? 8 : nSir;
    if (sirenModels) memcpy(panel.sirenModels, sirenModels, 8);
    strncpy(panel.code, code ? code : "", sizeof panel.code - 1);
    pthread_mutex_unlock(&lock);
}

/* A proxy tag held near the reader (0: none). */
void AHidSim_presentTag(uint32_t tag) { proxyTag = tag; }
