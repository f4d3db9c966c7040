/*
 * Stands in for macOS's CoreFoundation, IOKit (registry + HID manager/device/queue) and
 * ForceFeedback frameworks, for running the macOS HID joystick back-end (Rewired/OSX) on other systems.
 * Holds only the functions and data symbols that back-end calls, plus a control API (fakemac_*)
 * for tests: create/attach/detach fake HID devices, set element values, read captured FF escapes
 * and output reports. The registered callbacks fire only in CFRunLoopRunInMode, on the calling
 * thread: the host turns its main thread's run loop once a frame, as a macOS player does.
 *
 * Device script for runs: the file named by FAKEMAC_SCRIPT, read at the first run loop turn. One
 * command a line, '#' starts a comment, lines in time order. A line at <turn> acts in the run loop
 * turn after that many turns; the host makes one turn a frame, so <turn> counts frames as the
 * start's key script does (a line at 300 acts after 300 frames have run):
 *   <turn> attach <pad> <vendor> <product> <class> <axes> <buttons> <hats> <name>
 *   <turn> attach <pad>                                plugs in again a pad attached before
 *   <turn> set <pad> axis|button|hat <n> <value>       n counts from 1
 *   <turn> detach <pad>
 * <pad> is a word naming the pad in the script, <class> its driver class (IOClass, e.g.
 * Xbox360ControllerClass) or - for none, <name> the product name (the rest of the line). A pad is
 * a game pad (Generic Desktop / Game Pad) with up to 9 axes (X, Y, Z, Rx, Ry, Rz, slider, dial,
 * wheel: 0..255, centred at 128), hats (0 up, clockwise to 7 up-left; 8 centred) and buttons (0/1).
 *
 * Build: gcc -shared -fPIC -O2 -o libfakemac.so fakemac.c -lpthread
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef long CFIndex;
typedef unsigned long CFTypeID;
typedef unsigned char Boolean;
typedef int32_t HRESULT;
typedef int kern_return_t;
typedef uint32_t io_object_t;

/* ---------- CF object model ---------- */

enum {
	TID_STRING = 7, TID_DICT = 18, TID_ARRAY = 19, TID_BOOLEAN = 21, TID_NUMBER = 22,
	TID_RUNLOOP = 43,
	TID_HIDMANAGER = 100, TID_HIDDEVICE = 101, TID_HIDELEMENT = 102, TID_HIDQUEUE = 103, TID_HIDVALUE = 104
};

typedef struct Obj {
	CFTypeID type;
	long refs; /* < 0: static, never freed */
} Obj;

typedef struct { Obj h; char *s; } Str;
typedef struct { Obj h; int64_t v; CFIndex size; } Num;
typedef struct { Obj h; CFIndex count, cap; int retains; Obj **items; } Arr;
typedef struct { Obj h; CFIndex count, cap; int retains; Obj **keys; Obj **values; } Dict;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)

static void *obj_new(CFTypeID type, size_t size) {
	Obj *o = calloc(1, size);
	o->type = type;
	o->refs = 1;
	return o;
}

static void obj_free(Obj *o);

const void *CFRetain(const void *cf) {
	Obj *o = (Obj *)cf;
	if (o && o->refs >= 0) __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	return cf;
}

void CFRelease(const void *cf) {
	Obj *o = (Obj *)cf;
	if (!o || o->refs < 0) return;
	if (__atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) == 0) obj_free(o);
}

CFTypeID CFGetTypeID(const void *cf) { return cf ? ((Obj *)cf)->type : 0; }

/* statics */
static Str runLoopMode = { { TID_STRING, -1 }, "kCFRunLoopDefaultMode" };
static Obj runLoop = { TID_RUNLOOP, -1 };
const void *kCFAllocatorDefault = NULL;
const void *kCFRunLoopDefaultMode = &runLoopMode;
/* CFArrayCallBacks / CFDictionary*CallBacks: { version, retain, release, copyDescription, equal(, hash) } */
const void *kCFTypeArrayCallBacks[5] = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0 };
const void *kCFTypeDictionaryKeyCallBacks[6] = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0, 0 };
const void *kCFTypeDictionaryValueCallBacks[5] = { 0, (void *)CFRetain, (void *)CFRelease, 0, 0 };

void *CFRunLoopGetCurrent(void) { return &runLoop; }

CFTypeID CFStringGetTypeID(void) { return TID_STRING; }
CFTypeID CFNumberGetTypeID(void) { return TID_NUMBER; }
CFTypeID CFBooleanGetTypeID(void) { return TID_BOOLEAN; }
CFTypeID CFArrayGetTypeID(void) { return TID_ARRAY; }

/* booleans: two static objects, as in CF; the value is which of the two it is */
static Obj booleanTrue = { TID_BOOLEAN, -1 }, booleanFalse = { TID_BOOLEAN, -1 };
const void *kCFBooleanTrue = &booleanTrue, *kCFBooleanFalse = &booleanFalse;
Boolean CFBooleanGetValue(const void *b) { return b == &booleanTrue; }

/* strings */
Str *CFStringCreateWithCString(const void *alloc, const char *s, uint32_t encoding) {
	if (!s) return NULL;
	Str *o = obj_new(TID_STRING, sizeof(Str));
	o->s = strdup(s);
	return o;
}

CFIndex CFStringGetLength(const Str *s) { return s ? (CFIndex)strlen(s->s) : 0; }
CFIndex CFStringGetMaximumSizeForEncoding(CFIndex length, uint32_t encoding) { return length * 4; }

Boolean CFStringGetCString(const Str *s, char *buffer, CFIndex size, uint32_t encoding) {
	if (!s || !buffer || (CFIndex)strlen(s->s) + 1 > size) return 0;
	strcpy(buffer, s->s);
	return 1;
}

/* numbers: CFNumberType 1..16 */
static CFIndex number_size(CFIndex type) {
	switch (type) {
	case 1: case 7: return 1;
	case 2: case 8: return 2;
	case 3: case 9: case 5: case 12: return 4;
	default: return 8;
	}
}

Num *CFNumberCreate(const void *alloc, CFIndex type, const void *p) {
	if (!p) return NULL;
	Num *o = obj_new(TID_NUMBER, sizeof(Num));
	o->size = number_size(type);
	switch (o->size) {
	case 1: o->v = *(const int8_t *)p; break;
	case 2: o->v = *(const int16_t *)p; break;
	case 4: o->v = *(const int32_t *)p; break;
	default: o->v = *(const int64_t *)p; break;
	}
	return o;
}

CFIndex CFNumberGetByteSize(const Num *n) { return n ? n->size : 0; }

/* Writes the value at the width of type; false when it does not fit. */
Boolean CFNumberGetValue(const Num *n, CFIndex type, void *p) {
	if (!n || !p) return 0;
	int64_t v = n->v;
	switch (number_size(type)) {
	case 1: *(int8_t *)p = (int8_t)v; return v == (int8_t)v;
	case 2: *(int16_t *)p = (int16_t)v; return v == (int16_t)v;
	case 4: *(int32_t *)p = (int32_t)v; return v == (int32_t)v;
	default: *(int64_t *)p = v; return 1;
	}
}

static int cf_equal(const Obj *a, const Obj *b) {
	if (a == b) return 1;
	if (!a || !b || a->type != b->type) return 0;
	if (a->type == TID_STRING) return strcmp(((Str *)a)->s, ((Str *)b)->s) == 0;
	if (a->type == TID_NUMBER) return ((Num *)a)->v == ((Num *)b)->v;
	return 0;
}

/* arrays */
Arr *CFArrayCreateMutable(const void *alloc, CFIndex capacity, const void *callBacks) {
	Arr *o = obj_new(TID_ARRAY, sizeof(Arr));
	o->retains = callBacks != NULL;
	return o;
}

void CFArrayAppendValue(Arr *a, const void *value) {
	if (!a) return;
	if (a->count == a->cap) {
		a->cap = a->cap ? a->cap * 2 : 8;
		a->items = realloc(a->items, a->cap * sizeof(Obj *));
	}
	a->items[a->count++] = (Obj *)value;
	if (a->retains) CFRetain(value);
}

CFIndex CFArrayGetCount(const Arr *a) { return a ? a->count : 0; }

const void *CFArrayGetValueAtIndex(const Arr *a, CFIndex i) {
	return (a && i >= 0 && i < a->count) ? a->items[i] : NULL;
}

/* dictionaries */
Dict *CFDictionaryCreateMutable(const void *alloc, CFIndex capacity, const void *keyCallBacks, const void *valueCallBacks) {
	Dict *o = obj_new(TID_DICT, sizeof(Dict));
	o->retains = keyCallBacks != NULL;
	return o;
}

static CFIndex dict_find(const Dict *d, const void *key) {
	for (CFIndex i = 0; d && i < d->count; i++)
		if (cf_equal(d->keys[i], key)) return i;
	return -1;
}

void CFDictionarySetValue(Dict *d, const void *key, const void *value) {
	if (!d || !key) return;
	CFIndex i = dict_find(d, key);
	if (d->retains) CFRetain(value);
	if (i >= 0) {
		if (d->retains) CFRelease(d->values[i]);
		d->values[i] = (Obj *)value;
		return;
	}
	if (d->count == d->cap) {
		d->cap = d->cap ? d->cap * 2 : 8;
		d->keys = realloc(d->keys, d->cap * sizeof(Obj *));
		d->values = realloc(d->values, d->cap * sizeof(Obj *));
	}
	if (d->retains) CFRetain(key);
	d->keys[d->count] = (Obj *)key;
	d->values[d->count++] = (Obj *)value;
}

const void *CFDictionaryGetValue(const Dict *d, const void *key) {
	CFIndex i = dict_find(d, key);
	return i >= 0 ? d->values[i] : NULL;
}

Boolean CFDictionaryContainsKey(const Dict *d, const void *key) { return dict_find(d, key) >= 0; }

/* ---------- IOKit registry: fake HID devices ---------- */

typedef struct Element {
	Obj h;
	struct Device *device;
	struct Element *parent;
	Arr *children;
	Str *name;
	uint32_t cookie, type, page, usage, reportSize;
	CFIndex min, max;
	int64_t value;
	struct Value *current;
} Element;

typedef struct Value { Obj h; Element *element; int64_t v; } Value;

typedef struct Escape { uint32_t command, inSize; unsigned char bytes[2]; } Escape;

typedef struct Device {
	io_object_t service;
	int attached;
	Dict *props;
	char ioClass[128];
	int ffAxes;
	Arr *elements; /* all elements, in creation order */
	Escape *escapes;
	int escapeCount, escapeCap;
	int reportCount;
	unsigned char lastReport[64];
} Device;

typedef struct Iterator { io_object_t id; io_object_t *services; int count, next; } Iterator;

#define MAX_DEVICES 64
#define MAX_ITERATORS 256
static Device *devices[MAX_DEVICES];
static int deviceCount;
static Iterator *iterators[MAX_ITERATORS];
static io_object_t nextIteratorId = 0x9000;

static Device *find_device(io_object_t service) {
	for (int i = 0; i < deviceCount; i++)
		if (devices[i]->service == service) return devices[i];
	return NULL;
}

static Element *find_element(Device *d, uint32_t cookie) {
	for (CFIndex i = 0; d && i < d->elements->count; i++) {
		Element *e = (Element *)d->elements->items[i];
		if (e->cookie == cookie) return e;
	}
	return NULL;
}

static int64_t prop_number(Device *d, const char *key) {
	Str k = { { TID_STRING, -1 }, (char *)key };
	const Num *n = CFDictionaryGetValue(d->props, &k);
	return n ? n->v : -1;
}

/* A device carries its primary usage and the usages of its top-level collections. */
static int device_has_usage(Device *d, int64_t page, int64_t usage) {
	if (prop_number(d, "PrimaryUsagePage") == page && (usage < 0 || prop_number(d, "PrimaryUsage") == usage)) return 1;
	for (CFIndex i = 0; i < d->elements->count; i++) {
		Element *e = (Element *)d->elements->items[i];
		if (!e->parent && e->page == page && (usage < 0 || e->usage == usage)) return 1;
	}
	return 0;
}

static int dict_matches(Device *d, const Dict *matching) {
	if (!matching) return 1;
	Str pageKey = { { TID_STRING, -1 }, "DeviceUsagePage" }, usageKey = { { TID_STRING, -1 }, "DeviceUsage" };
	const Num *page = CFDictionaryGetValue(matching, &pageKey), *usage = CFDictionaryGetValue(matching, &usageKey);
	if (!page) return 1;
	return device_has_usage(d, page->v, usage ? usage->v : -1);
}

static int device_matches(Device *d, const Dict *matching) {
	return d->attached && dict_matches(d, matching);
}

Dict *IOServiceMatching(const char *name) {
	Dict *d = CFDictionaryCreateMutable(NULL, 0, kCFTypeDictionaryKeyCallBacks, kCFTypeDictionaryValueCallBacks);
	Str *k = CFStringCreateWithCString(NULL, "IOProviderClass", 0), *v = CFStringCreateWithCString(NULL, name, 0);
	CFDictionarySetValue(d, k, v);
	CFRelease(k);
	CFRelease(v);
	return d;
}

/* Consumes one reference of matching. */
kern_return_t IOServiceGetMatchingServices(uint32_t masterPort, Dict *matching, io_object_t *existing) {
	LOCK();
	Iterator *it = calloc(1, sizeof(Iterator));
	it->services = calloc(MAX_DEVICES, sizeof(io_object_t));
	for (int i = 0; i < deviceCount; i++)
		if (device_matches(devices[i], matching)) it->services[it->count++] = devices[i]->service;
	it->id = nextIteratorId++;
	for (int i = 0; i < MAX_ITERATORS; i++)
		if (!iterators[i]) { iterators[i] = it; break; }
	*existing = it->id;
	UNLOCK();
	CFRelease(matching);
	return 0;
}

io_object_t IOIteratorNext(io_object_t iterator) {
	io_object_t s = 0;
	LOCK();
	for (int i = 0; i < MAX_ITERATORS; i++)
		if (iterators[i] && iterators[i]->id == iterator && iterators[i]->next < iterators[i]->count)
			s = iterators[i]->services[iterators[i]->next++];
	UNLOCK();
	return s;
}

kern_return_t IOObjectRetain(io_object_t o) { return 0; }

/* Services live in the registry; releasing an iterator frees it. */
kern_return_t IOObjectRelease(io_object_t o) {
	LOCK();
	for (int i = 0; i < MAX_ITERATORS; i++)
		if (iterators[i] && iterators[i]->id == o) {
			free(iterators[i]->services);
			free(iterators[i]);
			iterators[i] = NULL;
		}
	UNLOCK();
	return 0;
}

int IOObjectConformsTo(io_object_t o, const char *className) {
	Device *d = find_device(o);
	if (!d || !className) return 0;
	return strcmp(className, "IOHIDDevice") == 0 || strcmp(className, "IOService") == 0 || strcmp(className, d->ioClass) == 0;
}

/* ---------- IOHIDDevice / IOHIDElement / IOHIDValue ---------- */

typedef void (*ReportCallback)(void *ctx, int result, void *sender, int type, uint32_t id, void *report, CFIndex length);

typedef struct HidDevice {
	Obj h;
	Device *device;
	int openCount;
	ReportCallback reportCallback;
	void *reportContext;
} HidDevice;

#define kIOReturnNotAttached ((int)0xe00002d8)
#define kIOReturnError ((int)0xe00002bc)

CFTypeID IOHIDDeviceGetTypeID(void) { return TID_HIDDEVICE; }

HidDevice *IOHIDDeviceCreate(const void *alloc, io_object_t service) {
	Device *d = find_device(service);
	if (!d || !d->attached) return NULL;
	HidDevice *o = obj_new(TID_HIDDEVICE, sizeof(HidDevice));
	o->device = d;
	return o;
}

int IOHIDDeviceOpen(HidDevice *dev, uint32_t options) {
	if (!dev || !dev->device->attached) return kIOReturnNotAttached;
	dev->openCount++;
	return 0;
}

int IOHIDDeviceClose(HidDevice *dev, uint32_t options) {
	if (!dev || dev->openCount == 0) return kIOReturnError;
	dev->openCount--;
	return 0;
}

const void *IOHIDDeviceGetProperty(HidDevice *dev, const void *key) {
	return dev ? CFDictionaryGetValue(dev->device->props, key) : NULL;
}

Arr *IOHIDDeviceCopyMatchingElements(HidDevice *dev, const void *matching, uint32_t options) {
	if (!dev) return NULL;
	Arr *a = CFArrayCreateMutable(NULL, 0, kCFTypeArrayCallBacks);
	for (CFIndex i = 0; i < dev->device->elements->count; i++) CFArrayAppendValue(a, dev->device->elements->items[i]);
	return a;
}

/* The value returned follows the Get rule: it belongs to the element. */
int IOHIDDeviceGetValue(HidDevice *dev, Element *element, Value **pValue) {
	*pValue = NULL;
	if (!dev || !element || !dev->device->attached) return kIOReturnNotAttached;
	if (!element->current) {
		element->current = obj_new(TID_HIDVALUE, sizeof(Value));
		element->current->element = element;
	}
	element->current->v = element->value;
	*pValue = element->current;
	return 0;
}

int IOHIDDeviceSetReport(HidDevice *dev, int type, CFIndex reportID, const unsigned char *report, CFIndex length) {
	if (!dev || !dev->device->attached) return kIOReturnNotAttached;
	if (dev->openCount == 0) return kIOReturnError;
	LOCK();
	dev->device->reportCount++;
	memset(dev->device->lastReport, 0, sizeof(dev->device->lastReport));
	memcpy(dev->device->lastReport, report, length < 64 ? length : 64);
	UNLOCK();
	return 0;
}

void IOHIDDeviceRegisterInputReportCallback(HidDevice *dev, void *report, CFIndex length, ReportCallback callback, void *context) {
	if (!dev) return;
	dev->reportCallback = callback;
	dev->reportContext = context;
}

void IOHIDDeviceScheduleWithRunLoop(HidDevice *dev, void *runLoop, const void *mode) {}
void IOHIDDeviceUnscheduleFromRunLoop(HidDevice *dev, void *runLoop, const void *mode) {}
void IOHIDDeviceSetInputValueMatchingMultiple(HidDevice *dev, const void *multiple) {}

uint32_t IOHIDElementGetCookie(Element *e) { return e ? e->cookie : 0; }
uint32_t IOHIDElementGetUsagePage(Element *e) { return e ? e->page : 0; }
uint32_t IOHIDElementGetUsage(Element *e) { return e ? e->usage : 0; }
uint32_t IOHIDElementGetReportSize(Element *e) { return e ? e->reportSize : 0; }
CFIndex IOHIDElementGetLogicalMin(Element *e) { return e ? e->min : 0; }
CFIndex IOHIDElementGetLogicalMax(Element *e) { return e ? e->max : 0; }
const void *IOHIDElementGetName(Element *e) { return e ? e->name : NULL; }
Boolean IOHIDElementIsArray(Element *e) { return 0; }
Boolean IOHIDElementIsRelative(Element *e) { return 0; }
Boolean IOHIDElementIsWrapping(Element *e) { return 0; }
/* Sticks and buttons spring back to rest. */
Boolean IOHIDElementHasPreferredState(Element *e) { return 1; }
/* Hat switches report a value outside their range when centred. */
Boolean IOHIDElementHasNullState(Element *e) { return e && e->page == 1 && e->usage == 0x39; }
Element *IOHIDElementGetParent(Element *e) { return e ? e->parent : NULL; }
const void *IOHIDElementGetChildren(Element *e) { return e ? e->children : NULL; }

CFIndex IOHIDValueGetIntegerValue(Value *v) { return v ? (CFIndex)v->v : 0; }
Element *IOHIDValueGetElement(Value *v) { return v ? v->element : NULL; }

/* ---------- IOHIDManager and IOHIDQueue ---------- */

typedef void (*DeviceCallback)(void *ctx, int result, void *sender, void *device);
typedef void (*QueueCallback)(void *ctx, int result, void *sender);

typedef struct Manager {
	Obj h;
	Arr *matching;
	DeviceCallback matched, removed;
	void *matchedContext, *removedContext;
	int scheduled, open;
} Manager;

#define QUEUE_MAX 64
typedef struct Queue {
	Obj h;
	HidDevice *device;
	Element *elements[256];
	int elementCount;
	CFIndex depth;
	int64_t pending[QUEUE_MAX];
	Element *pendingElement[QUEUE_MAX];
	int pendingCount;
	QueueCallback callback;
	void *context;
	int scheduled, started;
} Queue;

typedef struct Event { Manager *target; Device *device; int attached; } Event;

#define MAX_LIVE 256
static Manager *managers[MAX_LIVE];
static Queue *queues[MAX_LIVE];
static Event events[1024];
static int eventCount;

static void live_add(void **list, void *o) {
	for (int i = 0; i < MAX_LIVE; i++) if (!list[i]) { list[i] = o; return; }
}

static void live_remove(void **list, void *o) {
	for (int i = 0; i < MAX_LIVE; i++) if (list[i] == o) list[i] = NULL;
}

static void post_event(Manager *target, Device *d, int attached) {
	if (eventCount < 1024) events[eventCount++] = (Event) { target, d, attached };
}

/* Removal is matched too, so the attached state is not looked at here. */
static int manager_matches(Manager *m, Device *d) {
	for (CFIndex i = 0; m->matching && i < m->matching->count; i++)
		if (dict_matches(d, (const Dict *)m->matching->items[i])) return 1;
	return 0;
}

Manager *IOHIDManagerCreate(const void *alloc, uint32_t options) {
	Manager *m = obj_new(TID_HIDMANAGER, sizeof(Manager));
	LOCK();
	live_add((void **)managers, m);
	UNLOCK();
	return m;
}

void IOHIDManagerSetDeviceMatchingMultiple(Manager *m, Arr *multiple) {
	if (!m) return;
	if (multiple) CFRetain(multiple);
	if (m->matching) CFRelease(m->matching);
	m->matching = multiple;
}

void IOHIDManagerRegisterDeviceMatchingCallback(Manager *m, DeviceCallback cb, void *ctx) { if (m) { m->matched = cb; m->matchedContext = ctx; } }
void IOHIDManagerRegisterDeviceRemovalCallback(Manager *m, DeviceCallback cb, void *ctx) { if (m) { m->removed = cb; m->removedContext = ctx; } }
void IOHIDManagerScheduleWithRunLoop(Manager *m, void *runLoop, const void *mode) { if (m) m->scheduled = 1; }
void IOHIDManagerUnscheduleFromRunLoop(Manager *m, void *runLoop, const void *mode) { if (m) m->scheduled = 0; }

/* Opening reports the devices already present as matched, on the next run loop turn. */
int IOHIDManagerOpen(Manager *m, uint32_t options) {
	if (!m) return kIOReturnError;
	LOCK();
	m->open = 1;
	for (int i = 0; i < deviceCount; i++)
		if (devices[i]->attached) post_event(m, devices[i], 1);
	UNLOCK();
	return 0;
}

int IOHIDManagerClose(Manager *m, uint32_t options) {
	if (m) m->open = 0;
	return 0;
}

Queue *IOHIDQueueCreate(const void *alloc, HidDevice *device, CFIndex depth, uint32_t options) {
	if (!device) return NULL;
	Queue *q = obj_new(TID_HIDQUEUE, sizeof(Queue));
	q->device = (HidDevice *)CFRetain(device);
	q->depth = depth > 0 && depth < QUEUE_MAX ? depth : QUEUE_MAX;
	LOCK();
	live_add((void **)queues, q);
	UNLOCK();
	return q;
}

void IOHIDQueueRegisterValueAvailableCallback(Queue *q, QueueCallback cb, void *ctx) { if (q) { q->callback = cb; q->context = ctx; } }
void IOHIDQueueScheduleWithRunLoop(Queue *q, void *runLoop, const void *mode) { if (q) q->scheduled = 1; }
void IOHIDQueueUnscheduleFromRunLoop(Queue *q, void *runLoop, const void *mode) { if (q) q->scheduled = 0; }
void IOHIDQueueStart(Queue *q) { if (q) q->started = 1; }
void IOHIDQueueStop(Queue *q) { if (q) q->started = 0; }

void IOHIDQueueAddElement(Queue *q, Element *e) {
	if (!q || !e) return;
	for (int i = 0; i < q->elementCount; i++) if (q->elements[i] == e) return;
	if (q->elementCount < 256) q->elements[q->elementCount++] = e;
}

/* Copy rule: the caller releases the value. */
Value *IOHIDQueueCopyNextValueWithTimeout(Queue *q, double timeout) {
	if (!q) return NULL;
	LOCK();
	Value *v = NULL;
	if (q->pendingCount > 0) {
		v = obj_new(TID_HIDVALUE, sizeof(Value));
		v->element = q->pendingElement[0];
		v->v = q->pending[0];
		q->pendingCount--;
		memmove(q->pending, q->pending + 1, q->pendingCount * sizeof(int64_t));
		memmove(q->pendingElement, q->pendingElement + 1, q->pendingCount * sizeof(Element *));
	}
	UNLOCK();
	return v;
}

/* ---------- ForceFeedback ---------- */

#define FF_OK 0
#define FFERR_NOINTERFACE ((HRESULT)0x80004002)
#define FFERR_INVALIDPARAM ((HRESULT)0x80070057)

typedef struct FFDevice { Device *device; int released; } FFDevice;

typedef struct {
	uint32_t ffSpecVer, supportedEffects, emulatedEffects, subType, numFfAxes;
	uint8_t ffAxes[32];
	uint32_t storageCapacity, playbackCapacity, firmwareVer, hardwareVer, driverVer;
} FFCAPABILITIES;

typedef struct {
	uint32_t dwSize, dwCommand;
	void *lpvInBuffer;
	uint32_t cbInBuffer;
	void *lpvOutBuffer;
	uint32_t cbOutBuffer;
} FFEFFESCAPE;

HRESULT FFIsForceFeedback(io_object_t service) {
	Device *d = find_device(service);
	return d && d->attached && d->ffAxes > 0 ? FF_OK : FFERR_NOINTERFACE;
}

HRESULT FFCreateDevice(io_object_t service, FFDevice **out) {
	Device *d = find_device(service);
	if (!out || !d || d->ffAxes <= 0) return FFERR_NOINTERFACE;
	*out = calloc(1, sizeof(FFDevice));
	(*out)->device = d;
	return FF_OK;
}

HRESULT FFReleaseDevice(FFDevice *ff) {
	if (!ff) return FFERR_INVALIDPARAM;
	ff->released = 1; /* kept allocated: a late call on it stays harmless */
	return FF_OK;
}

HRESULT FFDeviceGetForceFeedbackCapabilities(FFDevice *ff, FFCAPABILITIES *caps) {
	if (!ff || !caps || ff->released) return FFERR_INVALIDPARAM;
	memset(caps, 0, sizeof(*caps));
	caps->numFfAxes = ff->device->ffAxes;
	for (int i = 0; i < ff->device->ffAxes && i < 32; i++) caps->ffAxes[i] = (uint8_t)i;
	caps->supportedEffects = 1; /* constant force */
	return FF_OK;
}

/* A 360-driver pad: each escape carries a command and the 2-byte motor buffer. */
HRESULT FFDeviceEscape(FFDevice *ff, FFEFFESCAPE *escape) {
	if (!ff || !escape || ff->released || escape->dwSize < sizeof(FFEFFESCAPE)) return FFERR_INVALIDPARAM;
	LOCK();
	Device *d = ff->device;
	if (d->escapeCount == d->escapeCap) {
		d->escapeCap = d->escapeCap ? d->escapeCap * 2 : 64;
		d->escapes = realloc(d->escapes, d->escapeCap * sizeof(Escape));
	}
	Escape *e = &d->escapes[d->escapeCount++];
	e->command = escape->dwCommand;
	e->inSize = escape->cbInBuffer;
	e->bytes[0] = escape->lpvInBuffer ? ((unsigned char *)escape->lpvInBuffer)[0] : 0;
	e->bytes[1] = escape->lpvInBuffer ? ((unsigned char *)escape->lpvInBuffer)[1] : 0;
	UNLOCK();
	return FF_OK;
}

/* ---------- freeing ---------- */

static void obj_free(Obj *o) {
	switch (o->type) {
	case TID_STRING: free(((Str *)o)->s); break;
	case TID_ARRAY: {
		Arr *a = (Arr *)o;
		if (a->retains) for (CFIndex i = 0; i < a->count; i++) CFRelease(a->items[i]);
		free(a->items);
		break;
	}
	case TID_DICT: {
		Dict *d = (Dict *)o;
		if (d->retains) for (CFIndex i = 0; i < d->count; i++) { CFRelease(d->keys[i]); CFRelease(d->values[i]); }
		free(d->keys);
		free(d->values);
		break;
	}
	case TID_HIDMANAGER:
		LOCK(); live_remove((void **)managers, o); UNLOCK();
		if (((Manager *)o)->matching) CFRelease(((Manager *)o)->matching);
		break;
	case TID_HIDQUEUE:
		LOCK(); live_remove((void **)queues, o); UNLOCK();
		CFRelease(((Queue *)o)->device);
		break;
	case TID_HIDELEMENT:
		return; /* elements belong to their device for the whole run */
	}
	free(o);
}

/* ---------- control API for runs and tests ---------- */

static void set_number(Dict *d, const char *key, int64_t v) {
	Str *k = CFStringCreateWithCString(NULL, key, 0);
	Num *n = CFNumberCreate(NULL, 4, &v);
	CFDictionarySetValue(d, k, n);
	CFRelease(k);
	CFRelease(n);
}

static void set_string(Dict *d, const char *key, const char *v) {
	if (!v) return;
	Str *k = CFStringCreateWithCString(NULL, key, 0), *s = CFStringCreateWithCString(NULL, v, 0);
	CFDictionarySetValue(d, k, s);
	CFRelease(k);
	CFRelease(s);
}

/* Makes a detached device and returns its service id. ioClass names the driver class
 * (e.g. "Xbox360ControllerClass"); ffAxes > 0 gives it force feedback. */
io_object_t fakemac_device_create(const char *product, const char *manufacturer, const char *serial, const char *transport,
		long vendorId, long productId, long version, long locationId, long usagePage, long usage, const char *ioClass, int ffAxes) {
	LOCK();
	if (deviceCount >= MAX_DEVICES) { UNLOCK(); return 0; }
	Device *d = calloc(1, sizeof(Device));
	d->service = 0x1000 + deviceCount * 4;
	d->props = CFDictionaryCreateMutable(NULL, 0, kCFTypeDictionaryKeyCallBacks, kCFTypeDictionaryValueCallBacks);
	d->elements = CFArrayCreateMutable(NULL, 0, kCFTypeArrayCallBacks);
	set_string(d->props, "Product", product);
	set_string(d->props, "Manufacturer", manufacturer);
	set_string(d->props, "SerialNumber", serial);
	set_string(d->props, "Transport", transport);
	set_number(d->props, "VendorID", vendorId);
	set_number(d->props, "ProductID", productId);
	set_number(d->props, "VersionNumber", version);
	set_number(d->props, "LocationID", locationId);
	set_number(d->props, "PrimaryUsagePage", usagePage);
	set_number(d->props, "PrimaryUsage", usage);
	set_number(d->props, "MaxInputReportSize", 64);
	set_number(d->props, "MaxOutputReportSize", 64);
	strncpy(d->ioClass, ioClass ? ioClass : "IOHIDDevice", sizeof(d->ioClass) - 1);
	d->ffAxes = ffAxes;
	devices[deviceCount++] = d;
	UNLOCK();
	return d->service;
}

/* Adds an element under the element with parentCookie (0: top level). type is IOHIDElementType. */
int fakemac_device_add_element(io_object_t service, uint32_t parentCookie, uint32_t cookie, uint32_t type,
		uint32_t usagePage, uint32_t usage, uint32_t reportSize, long min, long max, const char *name) {
	LOCK();
	Device *d = find_device(service);
	Element *parent = parentCookie ? find_element(d, parentCookie) : NULL;
	if (!d || (parentCookie && !parent) || find_element(d, cookie)) { UNLOCK(); return 0; }
	Element *e = obj_new(TID_HIDELEMENT, sizeof(Element));
	e->h.refs = -1;
	e->device = d;
	e->parent = parent;
	e->cookie = cookie;
	e->type = type;
	e->page = usagePage;
	e->usage = usage;
	e->reportSize = reportSize;
	e->min = min;
	e->max = max;
	e->name = name ? CFStringCreateWithCString(NULL, name, 0) : NULL;
	CFArrayAppendValue(d->elements, e);
	if (parent) {
		if (!parent->children) parent->children = CFArrayCreateMutable(NULL, 0, kCFTypeArrayCallBacks);
		CFArrayAppendValue(parent->children, e);
	}
	UNLOCK();
	return 1;
}

/* Plugs the device in: matching HID managers get their matched callback on the next run loop turn. */
void fakemac_attach(io_object_t service) {
	LOCK();
	Device *d = find_device(service);
	if (d && !d->attached) {
		d->attached = 1;
		post_event(NULL, d, 1);
	}
	UNLOCK();
}

void fakemac_detach(io_object_t service) {
	LOCK();
	Device *d = find_device(service);
	if (d && d->attached) {
		d->attached = 0;
		post_event(NULL, d, 0);
	}
	UNLOCK();
}

/* Sets an element's value; started queues holding the element get it queued. */
int fakemac_set_value(io_object_t service, uint32_t cookie, long value) {
	LOCK();
	Device *d = find_device(service);
	Element *e = find_element(d, cookie);
	if (!e) { UNLOCK(); return 0; }
	e->value = value;
	for (int i = 0; i < MAX_LIVE; i++) {
		Queue *q = queues[i];
		if (!q || !q->started || q->device->device != d) continue;
		for (int j = 0; j < q->elementCount; j++) {
			if (q->elements[j] != e) continue;
			if (q->pendingCount == q->depth) {
				q->pendingCount--;
				memmove(q->pending, q->pending + 1, q->pendingCount * sizeof(int64_t));
				memmove(q->pendingElement, q->pendingElement + 1, q->pendingCount * sizeof(Element *));
			}
			q->pending[q->pendingCount] = value;
			q->pendingElement[q->pendingCount++] = e;
		}
	}
	UNLOCK();
	return 1;
}

/* ---------- device script and run loop ---------- */

typedef struct ScriptPad { char id[32]; io_object_t service; int count[3]; /* axes, hats, buttons */ } ScriptPad;
static ScriptPad pads[MAX_DEVICES];
static int padCount;
static long turns;
static char *script; /* the lines not yet run */

static ScriptPad *script_pad(const char *id) {
	for (int i = 0; i < padCount; i++) if (strcmp(pads[i].id, id) == 0) return &pads[i];
	return NULL;
}

/* The cookie of a pad's element n (from 1) of a kind (0 axis, 1 hat, 2 button), 0 if none:
 * 1 is the pad's collection, then come its axes, hats and buttons. */
static uint32_t script_cookie(ScriptPad *p, int kind, int n) {
	if (kind < 0 || n < 1 || n > p->count[kind]) return 0;
	return 1 + n + (kind > 0 ? p->count[0] : 0) + (kind > 1 ? p->count[1] : 0);
}

static void script_attach(const char *id, const char *args) {
	ScriptPad *p = script_pad(id);
	long vendor, product;
	char ioClass[128], serial[40];
	int n = 0;
	if (!p && padCount < MAX_DEVICES) {
		p = &pads[padCount];
		if (sscanf(args, "%li %li %127s %d %d %d %n", &vendor, &product, ioClass, &p->count[0], &p->count[2], &p->count[1], &n) < 6 || !n) {
			fprintf(stderr, "fakemac: new pad %s: attach needs its vendor, product, class, axes, buttons, hats and name\n", id);
			return;
		}
		padCount++;
		snprintf(p->id, sizeof(p->id), "%s", id);
		snprintf(serial, sizeof(serial), "SN-%s", id);
		if (p->count[0] > 9) p->count[0] = 9;
		p->service = fakemac_device_create(args + n, "Fake", serial, "USB", vendor, product, 0x100, 0x14100000 + padCount, 1, 5,
			strcmp(ioClass, "-") ? ioClass : NULL, 0);
		fakemac_device_add_element(p->service, 0, 1, 513, 1, 5, 0, 0, 0, NULL);
		for (int i = 1; i <= p->count[0]; i++) {
			fakemac_device_add_element(p->service, 1, script_cookie(p, 0, i), 3, 1, 0x2f + i, 8, 0, 255, NULL);
			fakemac_set_value(p->service, script_cookie(p, 0, i), 128);
		}
		for (int i = 1; i <= p->count[1]; i++) {
			fakemac_device_add_element(p->service, 1, script_cookie(p, 1, i), 1, 1, 0x39, 4, 0, 7, "Hat");
			fakemac_set_value(p->service, script_cookie(p, 1, i), 8);
		}
		for (int i = 1; i <= p->count[2]; i++) fakemac_device_add_element(p->service, 1, script_cookie(p, 2, i), 2, 9, i, 1, 0, 1, NULL);
	}
	if (p) fakemac_attach(p->service);
}

static void script_line(char *line) {
	char command[16], id[32], kind[16] = "";
	int n = 0, index = 0;
	long value = 0;
	line[strcspn(line, "#\r")] = 0;
	if (sscanf(line, "%*d %15s %31s %n", command, id, &n) == 2 && strcmp(command, "attach") == 0) {
		script_attach(id, line + n);
		return;
	}
	ScriptPad *p = n ? script_pad(id) : NULL;
	uint32_t cookie = p && sscanf(line + n, "%15s %d %ld", kind, &index, &value) == 3
		? script_cookie(p, !strcmp(kind, "axis") ? 0 : !strcmp(kind, "hat") ? 1 : !strcmp(kind, "button") ? 2 : -1, index) : 0;
	if (p && strcmp(command, "detach") == 0) fakemac_detach(p->service);
	else if (cookie && strcmp(command, "set") == 0) fakemac_set_value(p->service, cookie, value);
	else if (line[strspn(line, " \t")]) fprintf(stderr, "fakemac: bad script line: %s\n", line);
}

/* Runs the script's lines due at this turn. */
static void script_turn(void) {
	if (!script) {
		const char *path = getenv("FAKEMAC_SCRIPT");
		FILE *f = path && *path ? fopen(path, "rb") : NULL;
		long size = f && fseek(f, 0, SEEK_END) == 0 ? ftell(f) : 0;
		script = calloc(1, size > 0 ? size + 1 : 1);
		if (f) { rewind(f); size = fread(script, 1, size > 0 ? size : 0, f); fclose(f); }
		else if (path && *path) fprintf(stderr, "fakemac: can't read the device script %s\n", path);
	}
	turns++;
	while (*script) {
		char *end;
		long at = strtol(script, &end, 10);
		if (end != script && at >= turns) break;
		end = script + strcspn(script, "\n");
		char *next = *end ? end + 1 : end;
		*end = 0;
		script_line(script);
		script = next;
	}
}

/* One run loop turn on the calling thread, whatever the mode, never waiting: the device script's
 * lines due, then device matched/removed callbacks of open, scheduled managers, then
 * value-available callbacks of started, scheduled queues with values. */
int32_t CFRunLoopRunInMode(const void *mode, double seconds, Boolean returnAfterSourceHandled) {
	int fired = 0;
	script_turn();
	/* Held across the callbacks (recursive): they call back in, and no other thread may free a
	 * manager or queue meanwhile. */
	LOCK();
	int n = eventCount;
	Event *pending = malloc((n ? n : 1) * sizeof(Event));
	memcpy(pending, events, n * sizeof(Event));
	eventCount = 0;
	for (int i = 0; i < n; i++) {
		for (int j = 0; j < MAX_LIVE; j++) {
			Manager *m = managers[j];
			if (!m || !m->open || !m->scheduled) continue;
			if (pending[i].target && pending[i].target != m) continue;
			if (!manager_matches(m, pending[i].device)) continue;
			DeviceCallback cb = pending[i].attached ? m->matched : m->removed;
			void *ctx = pending[i].attached ? m->matchedContext : m->removedContext;
			if (!cb) continue;
			HidDevice *dev = obj_new(TID_HIDDEVICE, sizeof(HidDevice));
			dev->device = pending[i].device;
			cb(ctx, 0, m, dev);
			CFRelease(dev);
			fired++;
		}
	}
	free(pending);
	for (int j = 0; j < MAX_LIVE; j++) {
		Queue *q = queues[j];
		if (!q || !q->started || !q->scheduled || !q->callback || q->pendingCount == 0) continue;
		q->callback(q->context, 0, q);
		fired++;
	}
	UNLOCK();
	return fired ? 4 : 3; /* kCFRunLoopRunHandledSource, kCFRunLoopRunTimedOut */
}

int fakemac_escape_count(io_object_t service) {
	LOCK();
	Device *d = find_device(service);
	int n = d ? d->escapeCount : 0;
	UNLOCK();
	return n;
}

/* Reads escape index: its command, input size and the two motor bytes. */
int fakemac_escape_get(io_object_t service, int index, uint32_t *command, uint32_t *inSize, unsigned char *bytes) {
	LOCK();
	Device *d = find_device(service);
	if (!d || index < 0 || index >= d->escapeCount) { UNLOCK(); return 0; }
	*command = d->escapes[index].command;
	*inSize = d->escapes[index].inSize;
	bytes[0] = d->escapes[index].bytes[0];
	bytes[1] = d->escapes[index].bytes[1];
	UNLOCK();
	return 1;
}

/* The number of output reports written to the device; the last one's first 64 bytes go to bytes. */
int fakemac_report_get(io_object_t service, unsigned char *bytes) {
	LOCK();
	Device *d = find_device(service);
	int n = d ? d->reportCount : 0;
	if (d && bytes) memcpy(bytes, d->lastReport, sizeof(d->lastReport));
	UNLOCK();
	return n;
}

/* Unplugs every device without callbacks and drops pending events: a clean registry for the
 * next run. Devices stay allocated since managed code may still hold their refs. */
void fakemac_reset(void) {
	LOCK();
	for (int i = 0; i < deviceCount; i++) devices[i]->attached = 0;
	eventCount = 0;
	UNLOCK();
}
