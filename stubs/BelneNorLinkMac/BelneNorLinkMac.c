/*
 * Stand-in for the native device driver library that 001_DraneFen calls through
 * DllImport("BelneNorLinkMac.dll") (Mono loads it as libBelneNorLinkMac.so).
 *
 * It simulates the USB devices listed in the environment variable BELNENORLINK_DEVICES
 * (hardware ids separated by ';', e.g. "USB\VID_1038&PID_1362&MI_00"); unset means the
 * default list below. BELNENORLINK_HEADSET=0 means no headset is attached (default: one is).
 * Device ids are 1, 2, 3... in list order. Whatever the driver writes (parameters, key
 * entries, action lists, layers, LEDs, joystick tables, headset LED and equalizer) is kept in
 * a small value store, and reads answer from it. Callbacks are kept and called: connect events
 * on Open (from a thread, as a driver does) and whatever the Sim* test hooks at the end raise.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BOOL int32_t
#define MAXDEV 32
#define MAXVAL 16384
#define HEADSET 0xFFFFu /* store id of the headset */

static const char *default_devices =
    "USB\\VID_1038&PID_1362&MI_00;USB\\VID_1038&PID_1311&MI_00;USB\\VID_1038&PID_1412&MI_00";

typedef BOOL (*connect_cb)(uint32_t, BOOL, int32_t);
typedef BOOL (*record_cb)(uint32_t, uint32_t, uint32_t, BOOL);
typedef BOOL (*action_cb)(uint32_t);
typedef BOOL (*mesure_cb)(uint32_t, uint32_t, uint32_t, BOOL, uint32_t);
typedef void (*mouse_cb)(uint32_t, int32_t, int32_t, int32_t);
typedef void (*free_cb)(uint32_t, int32_t, int32_t, int32_t, int32_t);
typedef void (*headset_cb)(BOOL);
typedef void (*notify_fn)(void);

static connect_cb on_connect;
static record_cb on_record;
static action_cb on_action;
static mesure_cb on_mesure;
static mouse_cb on_mouse;
static free_cb on_free;
static headset_cb on_headset;

static pthread_mutex_t lock;
static pthread_once_t once = PTHREAD_ONCE_INIT;

static struct { char hwid[128]; int present; } dev[MAXDEV];
static int ndev, headset_present;

/* ---- value store: (device id, name, index) -> value ---- */
static struct { int used; uint32_t id; char name[24]; uint64_t idx; int64_t val; } store[MAXVAL];

static void init_lock(void)
{
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&lock, &a);
}
#define LOCK() (pthread_once(&once, init_lock), pthread_mutex_lock(&lock))
#define UNLOCK() pthread_mutex_unlock(&lock)

static int find(uint32_t id, const char *name, uint64_t idx)
{
    for (int i = 0; i < MAXVAL; i++)
        if (store[i].used && store[i].id == id && store[i].idx == idx && !strcmp(store[i].name, name))
            return i;
    return -1;
}

static void put(uint32_t id, const char *name, uint64_t idx, int64_t val)
{
    LOCK();
    int i = find(id, name, idx);
    for (int j = 0; i < 0 && j < MAXVAL; j++)
        if (!store[j].used) i = j;
    if (i >= 0) {
        store[i].used = 1; store[i].id = id; store[i].idx = idx; store[i].val = val;
        snprintf(store[i].name, sizeof store[i].name, "%s", name);
    }
    UNLOCK();
}

static int get(uint32_t id, const char *name, uint64_t idx, int64_t *val)
{
    LOCK();
    int i = find(id, name, idx);
    if (i >= 0) *val = store[i].val;
    UNLOCK();
    return i >= 0;
}

static int64_t getd(uint32_t id, const char *name, uint64_t idx, int64_t dflt)
{
    int64_t v = dflt;
    get(id, name, idx, &v);
    return v;
}

static void drop(uint32_t id, const char *prefix)
{
    LOCK();
    for (int i = 0; i < MAXVAL; i++)
        if (store[i].used && store[i].id == id && !strncmp(store[i].name, prefix, strlen(prefix)))
            store[i].used = 0;
    UNLOCK();
}

static int valid(uint32_t id) { return id >= 1 && id <= (uint32_t)ndev && dev[id - 1].present; }

/* get/put of a uint32 through a pointer, answering false for a device that is not there */
static BOOL rd(uint32_t id, const char *name, uint64_t idx, uint32_t *p)
{
    if (!valid(id)) return 0;
    *p = (uint32_t)getd(id, name, idx, 0);
    return 1;
}
static BOOL wr(uint32_t id, const char *name, uint64_t idx, uint32_t v)
{
    if (!valid(id)) return 0;
    put(id, name, idx, v);
    return 1;
}

static void load_devices(void)
{
    const char *env = getenv("BELNENORLINK_DEVICES");
    const char *hs = getenv("BELNENORLINK_HEADSET");
    char buf[4096];
    snprintf(buf, sizeof buf, "%s", env ? env : default_devices);
    ndev = 0;
    for (char *save, *t = strtok_r(buf, ";", &save); t && ndev < MAXDEV; t = strtok_r(NULL, ";", &save)) {
        snprintf(dev[ndev].hwid, sizeof dev[ndev].hwid, "%s", t);
        dev[ndev].present = 1;
        put(ndev + 1, "firmware", 0, 1);
        ndev++;
    }
    headset_present = !(hs && !strcmp(hs, "0"));
    put(HEADSET, "firmware", 0, 1);
}

static uint64_t key(uint32_t layer, uint32_t page, uint32_t usage, BOOL press)
{
    return ((uint64_t)layer << 40) | ((uint64_t)(press != 0) << 32) | ((uint64_t)(page & 0xFFFF) << 16) | (usage & 0xFFFF);
}

/* ---- setup ---- */
void CreateDriver(int32_t *addr) { *addr = 1; }
void ReleaseDriver(int32_t h) { (void)h; }
void CallMe(notify_fn f) { if (f) f(); }

static void *raise_connects(void *arg)
{
    (void)arg;
    for (int i = 0; i < ndev; i++)
        if (dev[i].present && on_connect) on_connect(i + 1, 1, 0);
    return NULL;
}

BOOL Open(int32_t h)
{
    if (h != 1) return 0;
    load_devices();
    pthread_t t;
    pthread_create(&t, NULL, raise_connects, NULL);
    pthread_detach(t);
    return 1;
}
void Close(int32_t h) { (void)h; }

/* ---- listing ---- */
BOOL EnumerateDevices(int32_t h, int32_t *count)
{
    int n = 0;
    for (int i = 0; i < ndev; i++) n += dev[i].present;
    *count = n;
    return 1;
}
static int nth(int32_t index)
{
    for (int i = 0; i < ndev; i++)
        if (dev[i].present && index-- == 0) return i + 1;
    return 0;
}
BOOL GetDeviceID(int32_t h, int32_t index, uint32_t *id) { int d = nth(index); if (d) *id = d; return d != 0; }
static BOOL copy_hwid(uint32_t id, char *out, int32_t len)
{
    if (!valid(id) || len <= 0) return 0;
    snprintf(out, len, "%s", dev[id - 1].hwid);
    return 1;
}
BOOL GetDeviceName(int32_t h, int32_t index, char *name, int32_t len) { return copy_hwid(nth(index), name, len); }
BOOL GetHardwareID(int32_t h, uint32_t id, char *out, int32_t len) { return copy_hwid(id, out, len); }
BOOL EnumerateHIDDevices(int32_t h, int32_t *count) { return EnumerateDevices(h, count); }
BOOL GetHIDDeviceID(int32_t h, int32_t index, uint32_t *id) { return GetDeviceID(h, index, id); }
BOOL GetHIDDeviceName(int32_t h, int32_t index, char *name, int32_t len) { return GetDeviceName(h, index, name, len); }
BOOL GetHIDDeviceType(int32_t h, uint32_t index, uint32_t *type)
{
    int d = nth(index);
    if (d) *type = (uint32_t)getd(d, "hidtype", 0, 1);
    return d != 0;
}
/* Interfaces of one physical device (same text before "&MI_") share a root id. */
BOOL GetRootDeviceID(int32_t h, uint32_t id, uint64_t *root)
{
    if (!valid(id)) return 0;
    const char *s = dev[id - 1].hwid, *mi = strstr(s, "&MI_");
    size_t n = mi ? (size_t)(mi - s) : strlen(s);
    for (int i = 0; i < ndev; i++)
        if (!strncmp(dev[i].hwid, s, n)) { *root = i + 1; break; }
    return 1;
}
BOOL GetInterfaceID(int32_t h, uint32_t id, uint32_t *iface)
{
    if (!valid(id)) return 0;
    const char *mi = strstr(dev[id - 1].hwid, "&MI_");
    *iface = mi ? (uint32_t)strtoul(mi + 4, NULL, 16) : 0;
    return 1;
}

/* ---- callbacks ---- */
void SetConnectCallbackFnc(int32_t h, connect_cb f) { on_connect = f; }
void SetRecordKeyCallbackFnc(int32_t h, record_cb f) { on_record = f; }
void SetMesureKeyCallbackFnc(int32_t h, mesure_cb f) { on_mesure = f; }
void SetActionEventCallbackFnc(int32_t h, action_cb f) { on_action = f; }
void SetMesureMouseCallbackFnc(int32_t h, mouse_cb f) { on_mouse = f; }
void SetMesureFreeCallbackFnc(int32_t h, free_cb f) { on_free = f; }

/* ---- action lists: the list being built has handle 0 ---- */
enum { STEP_PRESS = 1, STEP_RELEASE, STEP_DELAY, STEP_EVENT, STEP_REPEAT, STEP_STOPREPEAT, STEP_SPECIAL, STEP_MOUSE };
static uint32_t next_list = 1;

static BOOL add_step(int type, int64_t a, int64_t b, int64_t c)
{
    uint64_t n = (uint64_t)getd(0, "list.len", 0, 0);
    put(0, "step.type", n, type);
    put(0, "step.a", n, a);
    put(0, "step.b", n, b);
    put(0, "step.c", n, c);
    put(0, "list.len", 0, n + 1);
    return 1;
}
static void copy_list(uint32_t from, uint32_t to)
{
    static const char *f[] = { "step.type", "step.a", "step.b", "step.c" };
    uint64_t n = (uint64_t)getd(0, "list.len", from, 0);
    for (uint64_t i = 0; i < n; i++)
        for (int k = 0; k < 4; k++)
            put(0, f[k], ((uint64_t)to << 32) | i, getd(0, f[k], ((uint64_t)from << 32) | i, 0));
    put(0, "list.len", to, n);
}
BOOL ActionListCreate(int32_t h) { put(0, "list.len", 0, 0); return 1; }
/* Reset drops every stored list, so the handles given out before run nothing any more. */
BOOL ActionListReset(int32_t h) { drop(0, "step."); drop(0, "list."); drop(0, "executed"); return 1; }
BOOL ActionListAddPress(int32_t h, uint32_t page, uint32_t usage, BOOL link) { return add_step(STEP_PRESS, page, usage, link); }
BOOL ActionListAddRelease(int32_t h, uint32_t page, uint32_t usage, BOOL link) { return add_step(STEP_RELEASE, page, usage, link); }
BOOL ActionListAddDelay(int32_t h, uint32_t delay) { return add_step(STEP_DELAY, delay, 0, 0); }
BOOL ActionListAddEvent(int32_t h, uint32_t code, BOOL link) { return add_step(STEP_EVENT, code, link, 0); }
BOOL ActionListAddRepeat(int32_t h) { return add_step(STEP_REPEAT, 0, 0, 0); }
BOOL ActionListAddStopRepeat(int32_t h) { return add_step(STEP_STOPREPEAT, 0, 0, 0); }
BOOL ActionListAddSpecial(int32_t h, uint32_t id, uint32_t a, uint32_t b) { return add_step(STEP_SPECIAL, id, a, b); }
BOOL ActionListAddMouseMovment(int32_t h, uint32_t axis, int32_t value, BOOL link) { return add_step(STEP_MOUSE, axis, value, link); }
BOOL ActionListClose(int32_t h, uint32_t *handle)
{
    LOCK();
    *handle = next_list++;
    copy_list(0, *handle);
    UNLOCK();
    return 1;
}
BOOL ActionListDelete(int32_t h, uint32_t handle) { put(0, "list.len", handle, 0); return 1; }
/* Runs a stored list: event steps raise the action event callback; the run is counted. */
BOOL ActionListExecute(int32_t h, uint32_t handle)
{
    int64_t n;
    if (handle == 0 || !get(0, "list.len", handle, &n)) return 0;
    put(0, "last", 0, handle); /* before the steps: an event step may run another list */
    for (int64_t i = 0; i < n; i++) {
        uint64_t ix = ((uint64_t)handle << 32) | (uint64_t)i;
        if (getd(0, "step.type", ix, 0) == STEP_EVENT && on_action) on_action((uint32_t)getd(0, "step.a", ix, 0));
    }
    put(0, "executed", handle, getd(0, "executed", handle, 0) + 1);
    return 1;
}

/* ---- key entries: kind 1 macro, 2 direct key, 3 set layer, 4 set layer with LEDs ---- */
static BOOL entry(uint32_t id, uint64_t k, int kind, int64_t a, int64_t b, int64_t c)
{
    if (!valid(id)) return 0;
    put(id, "entry.kind", k, kind);
    put(id, "entry.a", k, a);
    put(id, "entry.b", k, b);
    put(id, "entry.c", k, c);
    return 1;
}
BOOL SetDeviceEntry(int32_t h, uint32_t id, uint32_t layer, uint32_t page, uint32_t usage, BOOL press, uint32_t list)
{ return entry(id, key(layer, page, usage, press), 1, list, 0, 0); }
BOOL SetDeviceEntryDirect(int32_t h, uint32_t id, uint32_t layer, uint32_t page, uint32_t usage, BOOL press, uint32_t tpage, uint32_t tusage, BOOL tpress)
{ return entry(id, key(layer, page, usage, press), 2, tpage, tusage, tpress); }
BOOL SetDeviceEntrySetLayer(int32_t h, uint32_t id, uint32_t layer, uint32_t page, uint32_t usage, BOOL press, uint32_t to)
{ return entry(id, key(layer, page, usage, press), 3, to, 0, 0); }
BOOL SetDeviceEntrySetLayerWithLed(int32_t h, uint32_t id, uint32_t layer, uint32_t page, uint32_t usage, BOOL press, uint32_t to, uint32_t on, uint32_t off)
{ return entry(id, key(layer, page, usage, press), 4, to, on, off); }
BOOL ClearDeviceEntry(int32_t h, uint32_t id, uint32_t layer, uint32_t page, uint32_t usage, BOOL press)
{ return entry(id, key(layer, page, usage, press), 0, 0, 0, 0); }
BOOL SetNullMapping(int32_t h, uint32_t id) { if (!valid(id)) return 0; drop(id, "entry."); return 1; }
BOOL GetCurrentLayer(int32_t h, uint32_t id, uint32_t *layer) { return rd(id, "layer", 0, layer); }
BOOL SetCurrentLayer(int32_t h, uint32_t id, uint32_t layer) { return wr(id, "layer", 0, layer); }
BOOL SetRecordMode(int32_t h, uint32_t id, BOOL on) { return wr(id, "record", 0, on != 0); }
BOOL SetMesureMode(int32_t h, uint32_t id, BOOL on) { return wr(id, "mesure", 0, on != 0); }
BOOL SetListenMode(int32_t h, uint32_t id, BOOL on) { return wr(id, "listen", 0, on != 0); }

/* ---- mouse ---- */
BOOL get_KKDMouseResolution(int32_t h, uint32_t id, uint32_t level, uint32_t *v) { return rd(id, "resolution", level, v); }
BOOL put_KKDMouseResolution(int32_t h, uint32_t id, uint32_t level, uint32_t v) { return wr(id, "resolution", level, v); }
BOOL get_KKDUsbPoolingRate(int32_t h, uint32_t id, uint32_t *v) { return rd(id, "polling", 0, v); }
BOOL put_KKDUsbPoolingRate(int32_t h, uint32_t id, uint32_t v) { return wr(id, "polling", 0, v); }
BOOL get_KKDLedBrightness(int32_t h, uint32_t id, uint32_t ix, uint32_t *v) { return rd(id, "led", ix, v); }
BOOL put_KKDLedBrightness(int32_t h, uint32_t id, uint32_t ix, uint32_t v) { return wr(id, "led", ix, v); }
BOOL get_KKDResolutionLevel(int32_t h, uint32_t id, uint32_t *v) { return rd(id, "reslevel", 0, v); }
BOOL put_KKDResolutionLevel(int32_t h, uint32_t id, uint32_t v) { return wr(id, "reslevel", 0, v); }
BOOL get_KKDFirmwareVersion(int32_t h, uint32_t id, uint32_t *v) { return rd(id, "firmware", 0, v); }
BOOL get_KKDFirmwareVersion2(int32_t h, uint32_t id, uint32_t *v, uint32_t *err) { *err = 0; return rd(id, "firmware", 0, v); }
BOOL get_KKDModelNumber(int32_t h, uint32_t id, uint32_t *v) { return rd(id, "model", 0, v); }
BOOL KKDSetMode(int32_t h, uint32_t id, int32_t mode) { return wr(id, "mode", 0, (uint32_t)mode); }
BOOL KKDResetDevice(int32_t h, uint32_t id) { if (!valid(id)) return 0; drop(id, "entry."); put(id, "layer", 0, 0); return 1; }
BOOL KKDSaveProfileSetting(int32_t h, uint32_t id) { return wr(id, "saved", 0, (uint32_t)getd(id, "saved", 0, 0) + 1); }
BOOL get_DiabloLedPulsationSpeed(int32_t h, uint32_t id, uint32_t ix, uint32_t *v) { return rd(id, "pulsation", ix, v); }
BOOL put_DiabloLedPulsationSpeed(int32_t h, uint32_t id, uint32_t ix, uint32_t v) { return wr(id, "pulsation", ix, v); }
BOOL put_DiabloLedPulsationSpeed2(int32_t h, uint32_t id, uint32_t ix, uint32_t v, uint32_t *err)
{ BOOL r = wr(id, "pulsation", ix, v); *err = r ? 0 : 1; return r; }
BOOL get_DiabloMouseLiftoffDistance(int32_t h, uint32_t id, uint32_t *v) { return rd(id, "liftoff", 0, v); }
BOOL put_DiabloMouseLiftoffDistance(int32_t h, uint32_t id, uint32_t v) { return wr(id, "liftoff", 0, v); }
BOOL DiabloSaveClickTrackingCount(int32_t h, uint32_t id) { return valid(id); }
BOOL DiabloGetDeviceParameters(int32_t h, uint32_t id, uint32_t *polling, uint32_t *cur, uint32_t *res1, uint32_t *res2,
                               uint32_t *puls, uint32_t *bright, uint32_t *lift, uint32_t *left, uint32_t *right)
{
    uint32_t level;
    return rd(id, "polling", 0, polling) && rd(id, "reslevel", 0, &level) && rd(id, "resolution", level, cur)
        && rd(id, "resolution", 1, res1) && rd(id, "resolution", 2, res2) && rd(id, "pulsation", 1, puls)
        && rd(id, "led", 1, bright) && rd(id, "liftoff", 0, lift) && rd(id, "clicks", 0, left) && rd(id, "clicks", 1, right);
}
BOOL DiabloGetDeviceParametersEx(int32_t h, uint32_t id, uint32_t *m, uint32_t *b4, uint32_t *b5, uint32_t *m1, uint32_t *m2)
{
    return rd(id, "clicks", 2, m) && rd(id, "clicks", 3, b4) && rd(id, "clicks", 4, b5) && rd(id, "clicks", 5, m1) && rd(id, "clicks", 6, m2);
}
/* The button table is held by the driver until it is written to a device. */
BOOL DiabloMapButton(int32_t h, uint32_t button, uint32_t fn, uint32_t k1, uint32_t k2)
{
    put(0, "map.fn", button, fn); put(0, "map.key1", button, k1); put(0, "map.key2", button, k2);
    return 1;
}
BOOL DiabloClearMappingTable(int32_t h) { drop(0, "map."); return 1; }
BOOL DiabloWriteMappingTable(int32_t h, uint32_t id)
{
    if (!valid(id)) return 0;
    LOCK();
    drop(id, "map.");
    for (int i = 0; i < MAXVAL; i++)
        if (store[i].used && store[i].id == 0 && !strncmp(store[i].name, "map.", 4)) put(id, store[i].name, store[i].idx, store[i].val);
    UNLOCK();
    return 1;
}
BOOL ResumeUSBDevice(int32_t h, uint32_t id, uint32_t *err) { *err = 0; return 1; }
BOOL ClearPipeStall(int32_t h, uint32_t id, uint32_t *err) { *err = 0; return valid(id); }
BOOL PollChargerStatus(int32_t h, uint32_t id, uint32_t *mode, uint32_t *battery)
{ return rd(id, "charging", 0, mode) && rd(id, "battery", 0, battery); }
BOOL PollRFStatus(int32_t h, uint32_t id, uint32_t *mode, uint32_t *status)
{ return rd(id, "rfmode", 0, mode) && rd(id, "rfstatus", 0, status); }

/* ---- joystick (FREE) ---- */
BOOL SetJoystickEntryMouseMovement(int32_t h, uint32_t id, int32_t axe, int32_t value, int32_t sx, int32_t sy, int32_t sw)
{
    uint64_t k = ((uint64_t)axe << 32) | (uint32_t)value;
    return wr(id, "joy.sx", k, sx) && wr(id, "joy.sy", k, sy) && wr(id, "joy.sw", k, sw);
}
BOOL SetJoystick2DEntryMouseMovement(int32_t h, uint32_t id, int32_t axe, int32_t sx, int32_t sy, int32_t sw)
{ return wr(id, "joy2d.sx", axe, sx) && wr(id, "joy2d.sy", axe, sy) && wr(id, "joy2d.sw", axe, sw); }
/* pArray is rows*cols pairs of int16, SpeedY first, row-major. */
BOOL SetJoystick2DMouseMovementArray(int32_t h, uint32_t id, int32_t joy, int32_t rows, int32_t cols, const int16_t *a)
{
    if (!valid(id)) return 0;
    put(id, "joy2d.rows", joy, rows);
    put(id, "joy2d.cols", joy, cols);
    for (int i = 0; i < rows * cols; i++) {
        put(id, "joy2d.speedy", ((uint64_t)joy << 32) | i, a[2 * i]);
        put(id, "joy2d.speedx", ((uint64_t)joy << 32) | i, a[2 * i + 1]);
    }
    return 1;
}
BOOL ClearJoystick2D(int32_t h, uint32_t id, int32_t joy)
{ return wr(id, "joy2d.rows", joy, 0) && wr(id, "joy2d.cols", joy, 0); }
BOOL RegisterHotspot(int32_t h, uint32_t id, int32_t joy, int32_t x, int32_t y, uint32_t usage)
{
    uint64_t n = (uint64_t)getd(id, "hotspot.count", joy, 0);
    uint64_t k = ((uint64_t)joy << 32) | n;
    return wr(id, "hotspot.x", k, x) && wr(id, "hotspot.y", k, y) && wr(id, "hotspot.usage", k, usage)
        && wr(id, "hotspot.count", joy, n + 1);
}
BOOL ClearHotspots(int32_t h, uint32_t id) { if (!valid(id)) return 0; drop(id, "hotspot."); return 1; }
BOOL DefineDeadzone(int32_t h, uint32_t id, int32_t joy, int32_t radius) { return wr(id, "deadzone", joy, radius); }
BOOL EnableJoystick(int32_t h, uint32_t id, BOOL on) { return wr(id, "joyenabled", 0, on != 0); }
BOOL GetFreeControllerFirmwareVersion(int32_t h, uint32_t id, char *buf)
{
    if (!valid(id)) return 0;
    sprintf(buf, "%lld", (long long)getd(id, "firmware", 0, 0));
    return 1;
}

/* ---- headset ---- */
void CreateD3HeadsetDriver(int64_t *h) { *h = 2; }
void ReleaseD3HeadsetDriver(int64_t h) { (void)h; }
void D3HSetConnectCallback(int32_t h, headset_cb f) { on_headset = f; }
static void *raise_headset(void *arg) { if (on_headset) on_headset(headset_present); return arg; }
BOOL D3HOpen(int32_t h)
{
    if (ndev == 0) load_devices();
    if (!headset_present) return 0;
    pthread_t t;
    pthread_create(&t, NULL, raise_headset, NULL);
    pthread_detach(t);
    return 1;
}
void D3HClose(int32_t h) { (void)h; }
BOOL D3HSetLedColor(int32_t h, uint32_t r, uint32_t g, uint32_t b)
{ put(HEADSET, "color", 0, r); put(HEADSET, "color", 1, g); put(HEADSET, "color", 2, b); return headset_present; }
BOOL D3HSetLedMode(int32_t h, BOOL audio) { put(HEADSET, "ledmode", 0, audio != 0); return headset_present; }
BOOL D3HSetLedFadeMode(int32_t h, int32_t mode) { put(HEADSET, "fademode", 0, mode); return headset_present; }
BOOL D3HSetLedBlinkingDelay(int32_t h, uint32_t id, uint32_t delay, uint32_t duty)
{ put(HEADSET, "blink", 0, delay); put(HEADSET, "blink", 1, duty); return headset_present; }
/* Bands are staged by D3HSetEqualizer and reach the device on D3HSendEqualizerToDevice. */
BOOL D3HSetEqualizer(int32_t h, uint32_t band, uint32_t freq, int32_t power)
{ put(HEADSET, "eq.freq", band, freq); put(HEADSET, "eq.power", band, power); return headset_present; }
BOOL D3HResetEqualizer(int32_t h) { drop(HEADSET, "eq."); return headset_present; }
BOOL D3HSendEqualizerToDevice(int32_t h)
{
    if (!headset_present) return 0;
    LOCK();
    drop(HEADSET, "dev.eq.");
    for (int i = 0; i < MAXVAL; i++)
        if (store[i].used && store[i].id == HEADSET && !strncmp(store[i].name, "eq.", 3)) {
            char n[24];
            snprintf(n, sizeof n, "dev.%s", store[i].name);
            put(HEADSET, n, store[i].idx, store[i].val);
        }
    UNLOCK();
    return 1;
}
BOOL D3HGetFirmwareVersion(int32_t h, uint32_t *v)
{
    if (!headset_present) return 0;
    *v = (uint32_t)getd(HEADSET, "firmware", 0, 0);
    return 1;
}

/* ---- test hooks (not part of the driver API) ----
 * SimGet/SimSet read and write the value store (device id; 0xFFFF = headset; 0 = driver:
 * action lists "list.len"/"step.*" with index handle<<32|step, "executed" per handle, "last"
 * the handle last run), e.g.
 * SimSet(id, "battery", 0, 80) before PollChargerStatus. Key entries are under
 * "entry.kind/a/b/c" with index SimEntryKey(layer, page, usage, press).
 * SimKey is a key on the device: record mode -> record callback; else measure mode ->
 * measure callback, then the entry on the current layer is carried out.
 * SimConnect plugs or unplugs a device (adds it if its hardware id is new) and raises connect. */
uint64_t SimEntryKey(uint32_t layer, uint32_t page, uint32_t usage, BOOL press) { return key(layer, page, usage, press); }
BOOL SimGet(uint32_t id, const char *name, uint64_t idx, int64_t *val) { return get(id, name, idx, val); }
void SimSet(uint32_t id, const char *name, uint64_t idx, int64_t val) { put(id, name, idx, val); }

void SimKey(uint32_t id, uint32_t page, uint32_t usage, BOOL press, uint32_t clickTime)
{
    if (!valid(id)) return;
    if (getd(id, "record", 0, 0)) { if (on_record) on_record(id, page, usage, press); return; }
    if (getd(id, "mesure", 0, 0) && on_mesure) on_mesure(id, page, usage, press, clickTime);
    uint64_t k = key((uint32_t)getd(id, "layer", 0, 0), page, usage, press);
    switch (getd(id, "entry.kind", k, 0)) {
    case 1: ActionListExecute(1, (uint32_t)getd(id, "entry.a", k, 0)); break;
    case 4: put(id, "ledbits", 0, (getd(id, "ledbits", 0, 0) | getd(id, "entry.b", k, 0)) & ~getd(id, "entry.c", k, 0)); /* fall through */
    case 3: put(id, "layer", 0, getd(id, "entry.a", k, 0)); break;
    }
}
void SimMouse(uint32_t id, int32_t x, int32_t y, int32_t w) { if (valid(id) && getd(id, "mesure", 0, 0) && on_mouse) on_mouse(id, x, y, w); }
void SimFree(uint32_t id, int32_t x1, int32_t y1, int32_t x2, int32_t y2) { if (valid(id) && on_free) on_free(id, x1, y1, x2, y2); }
void SimHeadset(BOOL connected) { headset_present = connected != 0; if (on_headset) on_headset(headset_present); }
uint32_t SimConnect(const char *hwid, BOOL connected)
{
    int d = 0;
    LOCK();
    for (int i = 0; i < ndev && !d; i++)
        if (!strcmp(dev[i].hwid, hwid)) d = i + 1;
    if (!d && ndev < MAXDEV) {
        snprintf(dev[ndev].hwid, sizeof dev[ndev].hwid, "%s", hwid);
        d = ++ndev;
        put(d, "firmware", 0, 1);
    }
    if (d) dev[d - 1].present = connected != 0;
    UNLOCK();
    if (d && on_connect) on_connect(d, connected, 0);
    return d;
}
