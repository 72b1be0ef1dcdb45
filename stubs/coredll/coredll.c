/*
 * coredll stand-in: a small replacement for Windows CE's coredll.dll, so that the P/Invoke calls of
 * Ralranor.Native.WinApi and CalbeDor.WinApi run under Mono on Linux. It is not Microsoft's code; it
 * is written from what the callers need.
 *
 * Built by the normal `dotnet build` (stubs/coredll/coredll.targets, imported by
 * Ralranor/Ralranor.csproj) with gcc into libcoredll.so, copied beside every assembly that uses
 * it, also as libCoredll.so for DllImport("Coredll.dll") (Mono matches library names
 * case-sensitively).
 *
 * - Handles: one table for events, semaphores, files and find searches. Handles are small
 *   multiples of 4, never 0 or -1. Events and semaphores are objects that handles refer to; named
 *   ones are shared by name within the process (CreateEvent of an existing name and OpenEvent give
 *   a new handle to the same object).
 * - Waits: WaitForSingleObject / WaitForMultipleObjects (any or all, timeouts in ms, INFINITE
 *   0xFFFFFFFF) on one pthread mutex and condition variable. Results: WAIT_OBJECT_0 + index,
 *   WAIT_TIMEOUT (258) or WAIT_FAILED (0xFFFFFFFF).
 * - Files: POSIX calls. '\' in paths is taken as '/'. Sharing between open handles of one file is
 *   checked as on Windows (ERROR_SHARING_VIOLATION); a file without write permission counts as
 *   FILE_ATTRIBUTE_READONLY and cannot be opened for writing or deleted. The creation time is kept
 *   in the extended attribute "user.ce.creationtime" where the file system allows it, else the
 *   birth time (or the modification time) is reported.
 * - Strings: CE is Unicode; the callers use CharSet.Unicode, which Mono marshals as UTF-16, so every
 *   string here is UTF-16 (uint16_t) and is converted to UTF-8 for the OS.
 * - Errors: the Win32 error code is left in errno, which Mono stores for SetLastError = true
 *   (Marshal.GetLastWin32Error).
 * - Hot keys: RegisterHotKey / UnregisterHotKey keep a table of (window, id, modifiers, vk). One
 *   (window, id) holds one registration: registering it again replaces it. A key (vk with the same
 *   modifiers, MOD_KEYUP 0x1000 left out) can be registered only once. A window stand-in asks
 *   which key is registered for it with
 *       int StubFindHotKey(void* hwnd, unsigned vk, unsigned modifiers, int* id, unsigned* registered);
 *   hwnd: the window; vk: the virtual key pressed; modifiers: the modifier keys held (MOD_ALT 1,
 *   MOD_CONTROL 2, MOD_SHIFT 4, MOD_WIN 8). Returns 1 and fills *id (the id to send as wParam of
 *   WM_HOTKEY) and *registered (the modifiers as registered, with MOD_KEYUP 0x1000 if the release
 *   is to be sent too), or 0 if the window has no such hot key.
 *
 * Byte layouts filled for WinApi's FlatStruct classes (little endian, FILETIME = 100 ns since
 * 1601-01-01 UTC, 8 bytes):
 *   WIN32_FIND_DATA (CE), 560 bytes: 0 attributes, 4 creation, 12 last access, 20 last write,
 *     28 size high, 32 size low, 36 object id, 40 file name (260 UTF-16 units, 0-terminated).
 *   WIN32_FILE_ATTRIBUTE_DATA, 36 bytes: 0 attributes, 4 creation, 12 last access, 20 last write,
 *     28 size high, 32 size low.
 *
 * Devices (CreateFile of a CE device name, three letters, a digit and a colon; DeviceIoControl):
 * - "PMX0:", the power-manager driver. It keeps what the set calls send and returns it on the get
 *   calls (permit power-off, permit auto power-off, device lock, configuration; idle timeout and
 *   enable are kept only). Its first open creates the service's named events
 *   POWER_WATCHER_EVENT_INACTIVITY, _POWER_ON and _POWER_DOWN (manual reset, never signalled by
 *   the stand-in except _POWER_DOWN: IOCTL_PMX_POWER_OFF pulses it, which releases every thread
 *   waiting on it at that moment). A registered power-off notification gets an event of its own,
 *   POWER_WATCHER_EVENT_POWER_DOWN_HANDLED_<n>, whose name goes back in the notification block;
 *   deregistering closes it. Requests are: 12-byte header (size, access handle, process id), then
 *   the request's block; access handles are counted up and not checked.
 * - "COMn:", the serial port /dev/ttyS<n-1>; a path to a terminal (e.g. a pseudo-terminal) is a
 *   serial port as well. SetCommState (Win32 DCB) sets termios; ClearCommError gives the queue
 *   counts; GetCommModemStatus and EscapeCommFunction (DTR, RTS) work where the device has modem
 *   lines (a pseudo-terminal has none: ERROR_NOT_SUPPORTED). DeviceIoControl takes the port's OEM
 *   supply code CTL_CODE(FILE_DEVICE_SERIAL_PORT, 0x800, 0, 0): one input byte switches the supply
 *   on (1) or off (0); an output buffer of at least one byte gets the present state (the supply is
 *   kept per device, beyond the handle). CTL_CODE(0x8000, 0x800, 0, 0) (power-off allowed
 *   explicitly) is kept per device too.
 * Shell windows: FindWindow knows the task bar "HHTaskBar" and the desktop "DesktopExplorerWindow"
 *   (by class name; both visible at start), SetWindowPos moves, sizes, shows and hides them,
 *   IsWindowVisible tells, SystemParametersInfo keeps the work area (SPI_SETWORKAREA /
 *   SPI_GETWORKAREA; empty until set).
 * Services: RegisterService(type, index, dll, info) registers the service "<type><index>:", started
 *   unless info holds SERVICE_INIT_STOPPED (1); GetServiceHandle finds it by that name (and gives
 *   the dll name, UTF-16), ServiceIoControl starts, stops and tells its state (IOCTL_SERVICE_START,
 *   _STOP, _STATUS), DeregisterService removes it, ActivateService(type) starts the service
 *   registered with that type. ServiceManager.cs imports these without CharSet, so Mono hands their
 *   strings over as UTF-8 (char *), unlike the rest of this file.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/xattr.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define INVALID_HANDLE ((HANDLE)(intptr_t)-1)
#define INFINITE 0xFFFFFFFFu
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define MAXIMUM_WAIT_OBJECTS 64

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_WRITE_PROTECT 19
#define ERROR_NOT_SAME_DEVICE 17
#define ERROR_NO_MORE_FILES 18
#define ERROR_SHARING_VIOLATION 32
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_DISK_FULL 112
#define ERROR_NEGATIVE_SEEK 131
#define ERROR_DIR_NOT_EMPTY 145
#define ERROR_ALREADY_EXISTS 183
#define ERROR_FILENAME_EXCED_RANGE 206
#define ERROR_DIRECTORY 267
#define ERROR_TOO_MANY_POSTS 298
#define ERROR_IO_DEVICE 1117
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define ERROR_HOTKEY_NOT_REGISTERED 1419

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define FILE_SHARE_READ 1u
#define FILE_SHARE_WRITE 2u
#define CREATE_NEW 1
#define CREATE_ALWAYS 2
#define OPEN_EXISTING 3
#define OPEN_ALWAYS 4
#define TRUNCATE_EXISTING 5

#define FILE_ATTRIBUTE_READONLY 0x01u
#define FILE_ATTRIBUTE_DIRECTORY 0x10u
#define FILE_ATTRIBUTE_NORMAL 0x80u

#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3
#define MOD_KEYUP 0x1000u

#define FIND_DATA_SIZE 560
#define FIND_NAME_MAX 260
#define FILETIME_UNIX_EPOCH 116444736000000000LL
#define CREATION_XATTR "user.ce.creationtime"

/* Leaves the Win32 code in errno for Mono's SetLastError and hands back the given result. */
#define FAIL(code, result) do { errno = (code); return (result); } while (0)

/* ---------------------------------------------------------------------------------------------- */
/* handle table                                                                                   */

enum kind { H_FREE, H_EVENT, H_SEMAPHORE, H_FILE, H_FIND, H_DEVICE };   /* H_DEVICE: "PMX0:" */

struct kobj {                 /* event or semaphore */
	enum kind type;
	int refs;                 /* handles plus running waits */
	char *name;               /* NULL when unnamed */
	int manual, signaled;     /* event */
	unsigned long pulses;     /* event: counts EVENT_PULSE, which releases the waits running then */
	long count, max;          /* semaphore */
	struct kobj *next;        /* list of named objects */
};

struct file {
	int fd;
	DWORD access, share;
	dev_t dev;
	ino_t ino;
};

struct find {
	DIR *dir;
	char *path;               /* directory, UTF-8 */
	char *mask;               /* pattern, UTF-8 */
};

struct slot {
	enum kind kind;
	union { struct kobj *obj; struct file file; struct find find; } u;
};

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;
static struct slot *g_slots;
static size_t g_count;
static struct kobj *g_named;

static void init_cond(void)
{
	pthread_condattr_t attr;
	pthread_condattr_init(&attr);
	pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
	pthread_cond_init(&g_cond, &attr);
	pthread_condattr_destroy(&attr);
}

static void lock(void)
{
	pthread_once(&g_once, init_cond);
	pthread_mutex_lock(&g_lock);
}

static void unlock(void) { pthread_mutex_unlock(&g_lock); }

static HANDLE to_handle(size_t index) { return (HANDLE)(intptr_t)((index + 1) * 4); }

/* Slot of a handle in use, or NULL. Call with g_lock held. */
static struct slot *any_slot(HANDLE h)
{
	intptr_t v = (intptr_t)h;
	if (v <= 0 || (v & 3) != 0 || (size_t)(v / 4 - 1) >= g_count || g_slots[v / 4 - 1].kind == H_FREE)
		return NULL;
	return &g_slots[v / 4 - 1];
}

/* Slot of a handle of the given kind, or NULL. Call with g_lock held. */
static struct slot *slot_of(HANDLE h, enum kind kind)
{
	struct slot *s = any_slot(h);
	return (s && s->kind == kind) ? s : NULL;
}

/* Stores a new handle. Call with g_lock held. Returns NULL when out of memory. */
static HANDLE add_handle(enum kind kind, struct slot **out)
{
	size_t i;
	for (i = 0; i < g_count && g_slots[i].kind != H_FREE; ++i)
		;
	if (i == g_count) {
		size_t n = g_count ? g_count * 2 : 64;
		struct slot *grown = realloc(g_slots, n * sizeof *grown);
		if (!grown)
			return NULL;
		memset(grown + g_count, 0, (n - g_count) * sizeof *grown);
		g_slots = grown;
		g_count = n;
	}
	g_slots[i].kind = kind;
	*out = &g_slots[i];
	return to_handle(i);
}

static void release_obj(struct kobj *o)
{
	if (--o->refs > 0)
		return;
	if (o->name) {
		struct kobj **p = &g_named;
		while (*p != o)
			p = &(*p)->next;
		*p = o->next;
		free(o->name);
	}
	free(o);
}

static HANDLE pmx_open(void);

/* ---------------------------------------------------------------------------------------------- */
/* strings and errors                                                                             */

/* UTF-16 to UTF-8; '\' becomes '/' when path is set. Returns 0 or a Win32 error code. */
static int to_utf8(const WCHAR *w, char *out, size_t cap, int path)
{
	size_t n = 0;
	if (!w)
		return ERROR_INVALID_PARAMETER;
	for (; *w; ++w) {
		uint32_t c = *w;
		if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
			++w;
		}
		if (path && c == '\\')
			c = '/';
		if (n + 5 > cap)
			return path ? ERROR_FILENAME_EXCED_RANGE : ERROR_INVALID_PARAMETER;
		if (c < 0x80) {
			out[n++] = (char)c;
		} else if (c < 0x800) {
			out[n++] = (char)(0xC0 | (c >> 6));
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[n++] = (char)(0xE0 | (c >> 12));
			out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[n++] = (char)(0xF0 | (c >> 18));
			out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
			out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[n] = 0;
	return 0;
}

/* A file name argument as a path for the OS; returns 0 or the Win32 error code. */
static int path_arg(const WCHAR *w, char *path)
{
	int err = to_utf8(w, path, PATH_MAX, 1);
	return err ? err : (*path ? 0 : ERROR_PATH_NOT_FOUND);
}

/* Whether w is a CE device name: three letters, a digit and a colon ("COM1:"). Gives the letters
 * upper case and the digit. */
static int device_name(const WCHAR *w, char *prefix, int *index)
{
	int i;
	if (!w)
		return 0;
	for (i = 0; i < 3; ++i) {
		WCHAR c = w[i];
		if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')))
			return 0;
		prefix[i] = (char)((c >= 'a') ? c - 32 : c);
	}
	if (w[3] < '0' || w[3] > '9' || w[4] != ':' || w[5] != 0)
		return 0;
	prefix[3] = 0;
	*index = w[3] - '0';
	return 1;
}

/* UTF-8 to at most max-1 UTF-16 units, 0-terminated, written little endian at out. */
static void to_utf16(const char *s, unsigned char *out, size_t max)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p && n + 1 < max) {
		uint32_t c = *p++;
		int more = (c >= 0xF0) ? 3 : (c >= 0xE0) ? 2 : (c >= 0xC0) ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		for (; more > 0 && (*p & 0xC0) == 0x80; --more)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			if (n + 2 >= max)
				break;
			c -= 0x10000;
			out[2 * n] = (unsigned char)(0xD800 + (c >> 10));
			out[2 * n + 1] = (unsigned char)((0xD800 + (c >> 10)) >> 8);
			++n;
			c = 0xDC00 + (c & 0x3FF);
		}
		out[2 * n] = (unsigned char)c;
		out[2 * n + 1] = (unsigned char)(c >> 8);
		++n;
	}
	out[2 * n] = out[2 * n + 1] = 0;
}

/* ERROR_FILE_NOT_FOUND when the folder of path exists, else ERROR_PATH_NOT_FOUND. */
static int not_found(const char *path)
{
	char dir[PATH_MAX];
	struct stat st;
	const char *slash = strrchr(path, '/');
	if (!slash)
		return ERROR_FILE_NOT_FOUND;
	size_t n = (slash == path) ? 1 : (size_t)(slash - path);
	memcpy(dir, path, n);
	dir[n] = 0;
	return (stat(dir, &st) == 0 && S_ISDIR(st.st_mode)) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
}

static int win32_error(int e, const char *path)
{
	switch (e) {
	case ENOENT: return path ? not_found(path) : ERROR_FILE_NOT_FOUND;
	case ENOTDIR: return ERROR_PATH_NOT_FOUND;
	case EACCES: case EPERM: case EISDIR: return ERROR_ACCESS_DENIED;
	case EEXIST: return ERROR_FILE_EXISTS;
	case ENAMETOOLONG: return ERROR_FILENAME_EXCED_RANGE;
	case EINVAL: return ERROR_INVALID_PARAMETER;
	case ENOSPC: case EDQUOT: return ERROR_DISK_FULL;
	case ENOTEMPTY: return ERROR_DIR_NOT_EMPTY;
	case EROFS: return ERROR_WRITE_PROTECT;
	case EXDEV: return ERROR_NOT_SAME_DEVICE;
	case EBADF: return ERROR_INVALID_HANDLE;
	case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
	case EBUSY: case ETXTBSY: return ERROR_SHARING_VIOLATION;
	case ENOTTY: return ERROR_NOT_SUPPORTED;
	default: return ERROR_IO_DEVICE;
	}
}

/* ---------------------------------------------------------------------------------------------- */
/* events and semaphores                                                                          */

/* Creates (or, by name, opens) an event or semaphore and returns a new handle to it. */
static HANDLE create_obj(enum kind type, const WCHAR *wname, int manual, int signaled, long count, long max)
{
	char name[PATH_MAX];
	struct kobj *o = NULL;
	struct slot *s;
	int existed = 0, err;
	if (wname && *wname && (err = to_utf8(wname, name, sizeof name, 0)) != 0)
		FAIL(err, NULL);
	lock();
	if (wname && *wname) {
		for (o = g_named; o && strcmp(o->name, name) != 0; o = o->next)
			;
		if (o && o->type != type) {
			unlock();
			FAIL(ERROR_INVALID_HANDLE, NULL);
		}
		existed = (o != NULL);
	}
	if (!o) {
		o = calloc(1, sizeof *o);
		if (!o || (wname && *wname && !(o->name = strdup(name)))) {
			free(o);
			unlock();
			FAIL(ERROR_NOT_ENOUGH_MEMORY, NULL);
		}
		o->type = type;
		o->manual = manual;
		o->signaled = signaled;
		o->count = count;
		o->max = max;
		if (o->name) {
			o->next = g_named;
			g_named = o;
		}
	}
	++o->refs;
	HANDLE h = add_handle(type, &s);
	if (!h) {
		release_obj(o);
		unlock();
		FAIL(ERROR_NOT_ENOUGH_MEMORY, NULL);
	}
	s->u.obj = o;
	unlock();
	FAIL(existed ? ERROR_ALREADY_EXISTS : 0, h);
}

API HANDLE CreateEventW(void *attributes, BOOL manualReset, BOOL initialState, const WCHAR *name)
{
	return create_obj(H_EVENT, name, manualReset != 0, initialState != 0, 0, 0);
}

API HANDLE OpenEventW(DWORD access, BOOL inherit, const WCHAR *wname)
{
	char name[PATH_MAX];
	struct kobj *o;
	struct slot *s;
	int err;
	if (!wname || !*wname)
		FAIL(ERROR_INVALID_PARAMETER, NULL);
	if ((err = to_utf8(wname, name, sizeof name, 0)) != 0)
		FAIL(err, NULL);
	lock();
	for (o = g_named; o && strcmp(o->name, name) != 0; o = o->next)
		;
	if (!o || o->type != H_EVENT) {
		unlock();
		FAIL(o ? ERROR_INVALID_HANDLE : ERROR_FILE_NOT_FOUND, NULL);
	}
	HANDLE h = add_handle(H_EVENT, &s);
	if (h) {
		++o->refs;
		s->u.obj = o;
	}
	unlock();
	FAIL(h ? 0 : ERROR_NOT_ENOUGH_MEMORY, h);
}

/* SetEvent, ResetEvent and PulseEvent are macros on CE: EventModify(h, EVENT_SET), (h, EVENT_RESET)
 * and (h, EVENT_PULSE). A pulse releases every wait running at that moment and leaves the event
 * reset. */
API BOOL EventModify(HANDLE h, DWORD func)
{
	lock();
	struct slot *s = slot_of(h, H_EVENT);
	if (!s || (func != EVENT_SET && func != EVENT_RESET && func != EVENT_PULSE)) {
		unlock();
		FAIL(s ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE, 0);
	}
	s->u.obj->signaled = (func == EVENT_SET);
	if (func == EVENT_PULSE)
		++s->u.obj->pulses;
	if (func != EVENT_RESET)
		pthread_cond_broadcast(&g_cond);
	unlock();
	FAIL(0, 1);
}

API HANDLE CreateSemaphoreW(void *attributes, int32_t initialCount, int32_t maximumCount, const WCHAR *name)
{
	if (maximumCount <= 0 || initialCount < 0 || initialCount > maximumCount)
		FAIL(ERROR_INVALID_PARAMETER, NULL);
	return create_obj(H_SEMAPHORE, name, 0, 0, initialCount, maximumCount);
}

API BOOL ReleaseSemaphore(HANDLE h, int32_t releaseCount, int32_t *previousCount)
{
	lock();
	struct slot *s = slot_of(h, H_SEMAPHORE);
	if (!s || releaseCount <= 0) {
		unlock();
		FAIL(s ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE, 0);
	}
	struct kobj *o = s->u.obj;
	if (o->count + releaseCount > o->max) {
		unlock();
		FAIL(ERROR_TOO_MANY_POSTS, 0);
	}
	if (previousCount)
		*previousCount = (int32_t)o->count;
	o->count += releaseCount;
	pthread_cond_broadcast(&g_cond);
	unlock();
	FAIL(0, 1);
}

static int is_signaled(const struct kobj *o)
{
	return (o->type == H_EVENT) ? o->signaled : (o->count > 0);
}

/* Takes what a satisfied wait takes: an auto-reset event resets, a semaphore counts down. */
static void consume(struct kobj *o)
{
	if (o->type == H_SEMAPHORE)
		--o->count;
	else if (!o->manual)
		o->signaled = 0;
}

API DWORD WaitForMultipleObjects(DWORD count, const HANDLE *handles, BOOL waitAll, DWORD milliseconds)
{
	struct kobj *objs[MAXIMUM_WAIT_OBJECTS];
	unsigned long pulses[MAXIMUM_WAIT_OBJECTS];
	struct timespec deadline;
	DWORD i, result = WAIT_TIMEOUT;
	int timed_out = 0;
	if (count == 0 || count > MAXIMUM_WAIT_OBJECTS || !handles)
		FAIL(ERROR_INVALID_PARAMETER, WAIT_FAILED);
	lock();
	for (i = 0; i < count; ++i) {
		struct slot *s = any_slot(handles[i]);
		if (!s || (s->kind != H_EVENT && s->kind != H_SEMAPHORE)) {
			while (i > 0)
				release_obj(objs[--i]);
			unlock();
			FAIL(ERROR_INVALID_HANDLE, WAIT_FAILED);
		}
		objs[i] = s->u.obj;
		pulses[i] = objs[i]->pulses;
		++objs[i]->refs;      /* keeps the object while a handle to it is closed during the wait */
	}
	if (milliseconds != INFINITE) {
		clock_gettime(CLOCK_MONOTONIC, &deadline);
		deadline.tv_sec += milliseconds / 1000;
		deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
		if (deadline.tv_nsec >= 1000000000L) {
			deadline.tv_nsec -= 1000000000L;
			++deadline.tv_sec;
		}
	}
	for (;;) {
		if (waitAll) {
			for (i = 0; i < count && is_signaled(objs[i]); ++i)
				;
			if (i == count) {
				for (i = 0; i < count; ++i)
					consume(objs[i]);
				result = 0;
				break;
			}
		} else {
			for (i = 0; i < count && !is_signaled(objs[i]) && objs[i]->pulses == pulses[i]; ++i)
				;
			if (i < count) {
				if (is_signaled(objs[i]))
					consume(objs[i]);
				result = i;
				break;
			}
		}
		if (milliseconds == 0 || timed_out)
			break;
		if (milliseconds == INFINITE)
			pthread_cond_wait(&g_cond, &g_lock);
		else
			timed_out = (pthread_cond_timedwait(&g_cond, &g_lock, &deadline) == ETIMEDOUT);
	}
	for (i = 0; i < count; ++i)
		release_obj(objs[i]);
	unlock();
	FAIL(0, result);
}

API DWORD WaitForSingleObject(HANDLE h, DWORD milliseconds)
{
	return WaitForMultipleObjects(1, &h, 0, milliseconds);
}

/* ---------------------------------------------------------------------------------------------- */
/* files                                                                                          */

static int64_t to_filetime(struct timespec t)
{
	return FILETIME_UNIX_EPOCH + (int64_t)t.tv_sec * 10000000LL + t.tv_nsec / 100;
}

static struct timespec from_filetime(int64_t ft)
{
	struct timespec t;
	int64_t v = ft - FILETIME_UNIX_EPOCH;
	t.tv_sec = (time_t)(v / 10000000LL);
	t.tv_nsec = (long)(v % 10000000LL) * 100;
	if (t.tv_nsec < 0) {
		t.tv_nsec += 1000000000L;
		--t.tv_sec;
	}
	return t;
}

static DWORD attributes_of(const struct stat *st)
{
	if (S_ISDIR(st->st_mode))
		return FILE_ATTRIBUTE_DIRECTORY;
	return (st->st_mode & S_IWUSR) ? FILE_ATTRIBUTE_NORMAL : FILE_ATTRIBUTE_READONLY;
}

static void put32(unsigned char *p, uint32_t v)
{
	p[0] = (unsigned char)v; p[1] = (unsigned char)(v >> 8);
	p[2] = (unsigned char)(v >> 16); p[3] = (unsigned char)(v >> 24);
}

static void put64(unsigned char *p, int64_t v)
{
	put32(p, (uint32_t)v);
	put32(p + 4, (uint32_t)((uint64_t)v >> 32));
}

static int64_t creation_time(const char *path, const struct stat *st)
{
	int64_t ft;
	struct statx sx;
	if (getxattr(path, CREATION_XATTR, &ft, sizeof ft) == (ssize_t)sizeof ft)
		return ft;
	if (statx(AT_FDCWD, path, 0, STATX_BTIME, &sx) == 0 && (sx.stx_mask & STATX_BTIME)) {
		struct timespec t = { sx.stx_btime.tv_sec, sx.stx_btime.tv_nsec };
		return to_filetime(t);
	}
	return to_filetime(st->st_mtim);
}

/* The 36 bytes shared by WIN32_FILE_ATTRIBUTE_DATA and the head of WIN32_FIND_DATA. */
static void fill_attribute_data(unsigned char *p, const char *path, const struct stat *st)
{
	uint64_t size = S_ISDIR(st->st_mode) ? 0 : (uint64_t)st->st_size;
	put32(p, attributes_of(st));
	put64(p + 4, creation_time(path, st));
	put64(p + 12, to_filetime(st->st_atim));
	put64(p + 20, to_filetime(st->st_mtim));
	put32(p + 28, (uint32_t)(size >> 32));
	put32(p + 32, (uint32_t)size);
}

/* Whether an open of (access, share) collides with the handles already open on dev/ino. Call with
 * g_lock held. */
static int sharing_conflict(dev_t dev, ino_t ino, DWORD access, DWORD share)
{
	for (size_t i = 0; i < g_count; ++i) {
		const struct file *f = &g_slots[i].u.file;
		if (g_slots[i].kind != H_FILE || f->dev != dev || f->ino != ino)
			continue;
		if (((access & GENERIC_READ) && !(f->share & FILE_SHARE_READ)) ||
		    ((access & GENERIC_WRITE) && !(f->share & FILE_SHARE_WRITE)) ||
		    ((f->access & GENERIC_READ) && !(share & FILE_SHARE_READ)) ||
		    ((f->access & GENERIC_WRITE) && !(share & FILE_SHARE_WRITE)))
			return 1;
	}
	return 0;
}

static int open_elsewhere(dev_t dev, ino_t ino)
{
	for (size_t i = 0; i < g_count; ++i)
		if (g_slots[i].kind == H_FILE && g_slots[i].u.file.dev == dev && g_slots[i].u.file.ino == ino)
			return 1;
	return 0;
}

API HANDLE CreateFileW(const WCHAR *wname, DWORD access, DWORD share, void *security, DWORD disposition,
	DWORD attributes, HANDLE templateFile)
{
	char path[PATH_MAX];
	struct stat st;
	struct slot *s;
	char prefix[4];
	int err, flags, fd, index;
	if (device_name(wname, prefix, &index)) {
		if (strcmp(prefix, "PMX") == 0 && index == 0)
			return pmx_open();
		if (strcmp(prefix, "COM") != 0 || index == 0)
			FAIL(ERROR_FILE_NOT_FOUND, INVALID_HANDLE);
		snprintf(path, sizeof path, "/dev/ttyS%d", index - 1);
	} else if ((err = path_arg(wname, path)) != 0)
		FAIL(err, INVALID_HANDLE);
	flags = ((access & GENERIC_READ) && (access & GENERIC_WRITE)) ? O_RDWR
		: (access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY;
	switch (disposition) {
	case CREATE_NEW: flags |= O_CREAT | O_EXCL; break;
	case CREATE_ALWAYS: flags |= O_CREAT | O_TRUNC; break;
	case OPEN_EXISTING: break;
	case OPEN_ALWAYS: flags |= O_CREAT; break;
	case TRUNCATE_EXISTING: flags |= O_TRUNC; break;
	default: FAIL(ERROR_INVALID_PARAMETER, INVALID_HANDLE);
	}
	lock();
	int existed = (stat(path, &st) == 0);
	if (existed && S_ISDIR(st.st_mode)) {
		unlock();
		FAIL(ERROR_ACCESS_DENIED, INVALID_HANDLE);
	}
	/* A read-only file opens for reading only, whoever runs this (root passes the permission bits). */
	if (existed && disposition != CREATE_NEW && !(st.st_mode & S_IWUSR)
	    && ((access & GENERIC_WRITE) || (flags & O_TRUNC))) {
		unlock();
		FAIL(ERROR_ACCESS_DENIED, INVALID_HANDLE);
	}
	if (existed && disposition != CREATE_NEW && sharing_conflict(st.st_dev, st.st_ino, access, share)) {
		unlock();
		FAIL(ERROR_SHARING_VIOLATION, INVALID_HANDLE);
	}
	/* A terminal (serial port) opens without becoming the controlling one and without waiting for
	 * the carrier. */
	if (existed && S_ISCHR(st.st_mode))
		flags |= O_NOCTTY | O_NONBLOCK;
	fd = open(path, flags | O_CLOEXEC, (attributes & FILE_ATTRIBUTE_READONLY) ? 0444 : 0666);
	if (fd >= 0 && (flags & O_NONBLOCK))
		fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) & ~O_NONBLOCK);
	if (fd < 0 || fstat(fd, &st) != 0) {
		err = win32_error(errno, path);
		if (fd >= 0)
			close(fd);
		unlock();
		FAIL(err, INVALID_HANDLE);
	}
	HANDLE h = add_handle(H_FILE, &s);
	if (!h) {
		close(fd);
		unlock();
		FAIL(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE);
	}
	s->u.file.fd = fd;
	s->u.file.access = access;
	s->u.file.share = share;
	s->u.file.dev = st.st_dev;
	s->u.file.ino = st.st_ino;
	unlock();
	FAIL((existed && (disposition == CREATE_ALWAYS || disposition == OPEN_ALWAYS)) ? ERROR_ALREADY_EXISTS : 0, h);
}

/* File descriptor of a file handle that was opened with the needed access, or -1 (errno set). */
static int file_fd(HANDLE h, DWORD needed)
{
	lock();
	struct slot *s = slot_of(h, H_FILE);
	int fd = s ? s->u.file.fd : -1;
	DWORD access = s ? s->u.file.access : 0;
	unlock();
	if (fd < 0)
		FAIL(ERROR_INVALID_HANDLE, -1);
	if ((access & needed) != needed)
		FAIL(ERROR_ACCESS_DENIED, -1);
	return fd;
}

API BOOL ReadFile(HANDLE h, void *buffer, DWORD count, DWORD *read_, void *overlapped)
{
	DWORD done = 0;
	int fd = file_fd(h, GENERIC_READ);
	if (read_)
		*read_ = 0;
	if (fd < 0)
		return 0;
	while (done < count) {
		ssize_t n = read(fd, (char *)buffer + done, count - done);
		if (n < 0 && errno == EINTR)
			continue;
		if (n < 0) {
			int err = win32_error(errno, NULL);
			if (read_)
				*read_ = done;
			FAIL(err, 0);
		}
		if (n == 0)
			break;
		done += (DWORD)n;
	}
	if (read_)
		*read_ = done;
	FAIL(0, 1);
}

API BOOL WriteFile(HANDLE h, const void *buffer, DWORD count, DWORD *written, void *overlapped)
{
	DWORD done = 0;
	int fd = file_fd(h, GENERIC_WRITE);
	if (written)
		*written = 0;
	if (fd < 0)
		return 0;
	while (done < count) {
		ssize_t n = write(fd, (const char *)buffer + done, count - done);
		if (n < 0 && errno == EINTR)
			continue;
		if (n <= 0) {
			int err = (n == 0) ? ERROR_DISK_FULL : win32_error(errno, NULL);
			if (written)
				*written = done;
			FAIL(err, 0);
		}
		done += (DWORD)n;
	}
	if (written)
		*written = done;
	FAIL(0, 1);
}

/* The distance is the signed 64-bit value high:low, or the signed low word alone when high is
 * NULL. Returns the low word of the new position (the high word goes to *high), 0xFFFFFFFF on
 * failure. */
API DWORD SetFilePointer(HANDLE h, int32_t low, int32_t *high, DWORD method)
{
	int64_t distance = high ? (int64_t)(((uint64_t)(uint32_t)*high << 32) | (uint32_t)low) : low;
	int whence = (method == 0) ? SEEK_SET : (method == 1) ? SEEK_CUR : (method == 2) ? SEEK_END : -1;
	int fd = file_fd(h, 0);
	if (fd < 0)
		return 0xFFFFFFFFu;
	if (whence < 0)
		FAIL(ERROR_INVALID_PARAMETER, 0xFFFFFFFFu);
	off_t base = (whence == SEEK_SET) ? 0 : lseek(fd, 0, whence);
	if (base < 0)
		FAIL(win32_error(errno, NULL), 0xFFFFFFFFu);
	if (base + distance < 0)
		FAIL(ERROR_NEGATIVE_SEEK, 0xFFFFFFFFu);
	off_t pos = lseek(fd, base + distance, SEEK_SET);
	if (pos < 0)
		FAIL(win32_error(errno, NULL), 0xFFFFFFFFu);
	if (high)
		*high = (int32_t)((uint64_t)pos >> 32);
	FAIL(0, (DWORD)pos);
}

API DWORD GetFileSize(HANDLE h, DWORD *high)
{
	struct stat st;
	int fd = file_fd(h, 0);
	if (fd < 0)
		return 0xFFFFFFFFu;
	if (fstat(fd, &st) != 0)
		FAIL(win32_error(errno, NULL), 0xFFFFFFFFu);
	if (high)
		*high = (DWORD)((uint64_t)st.st_size >> 32);
	FAIL(0, (DWORD)st.st_size);
}

API BOOL SetEndOfFile(HANDLE h)
{
	int fd = file_fd(h, GENERIC_WRITE);
	if (fd < 0)
		return 0;
	off_t pos = lseek(fd, 0, SEEK_CUR);
	if (pos < 0 || ftruncate(fd, pos) != 0)
		FAIL(win32_error(errno, NULL), 0);
	FAIL(0, 1);
}

API BOOL FlushFileBuffers(HANDLE h)
{
	int fd = file_fd(h, GENERIC_WRITE);
	if (fd < 0)
		return 0;
	if (fsync(fd) != 0 && errno != EINVAL)
		FAIL(win32_error(errno, NULL), 0);
	FAIL(0, 1);
}

/* A NULL time is left unchanged. The creation time goes to the extended attribute. */
API BOOL SetFileTime(HANDLE h, const int64_t *creation, const int64_t *lastAccess, const int64_t *lastWrite)
{
	struct timespec times[2];
	int fd = file_fd(h, GENERIC_WRITE);
	if (fd < 0)
		return 0;
	times[0] = lastAccess ? from_filetime(*lastAccess) : (struct timespec){ 0, UTIME_OMIT };
	times[1] = lastWrite ? from_filetime(*lastWrite) : (struct timespec){ 0, UTIME_OMIT };
	if (futimens(fd, times) != 0)
		FAIL(win32_error(errno, NULL), 0);
	if (creation && fsetxattr(fd, CREATION_XATTR, creation, sizeof *creation, 0) != 0
	    && errno != ENOTSUP && errno != EOPNOTSUPP)
		FAIL(win32_error(errno, NULL), 0);
	FAIL(0, 1);
}

/* Events, semaphores, files and devices; a find search is ended by FindClose. */
API BOOL CloseHandle(HANDLE h)
{
	lock();
	struct slot *s = any_slot(h);
	if (!s || s->kind == H_FIND) {
		unlock();
		FAIL(ERROR_INVALID_HANDLE, 0);
	}
	if (s->kind == H_FILE)
		close(s->u.file.fd);
	else if (s->kind != H_DEVICE)
		release_obj(s->u.obj);
	s->kind = H_FREE;
	unlock();
	FAIL(0, 1);
}

API DWORD GetFileAttributesW(const WCHAR *wname)
{
	char path[PATH_MAX];
	struct stat st;
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0xFFFFFFFFu);
	if (stat(path, &st) != 0)
		FAIL(win32_error(errno, path), 0xFFFFFFFFu);
	FAIL(0, attributes_of(&st));
}

/* Only FILE_ATTRIBUTE_READONLY is kept (as the write permission of a file); the others are
 * accepted. */
API BOOL SetFileAttributesW(const WCHAR *wname, DWORD attributes)
{
	char path[PATH_MAX];
	struct stat st;
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (stat(path, &st) != 0)
		FAIL(win32_error(errno, path), 0);
	if (!S_ISDIR(st.st_mode)) {
		mode_t mode = (attributes & FILE_ATTRIBUTE_READONLY)
			? (st.st_mode & ~(mode_t)(S_IWUSR | S_IWGRP | S_IWOTH)) : (st.st_mode | S_IWUSR);
		if (chmod(path, mode & 07777) != 0)
			FAIL(win32_error(errno, path), 0);
	}
	FAIL(0, 1);
}

API BOOL GetFileAttributesExW(const WCHAR *wname, int level, unsigned char *data)
{
	char path[PATH_MAX];
	struct stat st;
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (level != 0 || !data)
		FAIL(ERROR_INVALID_PARAMETER, 0);
	if (stat(path, &st) != 0)
		FAIL(win32_error(errno, path), 0);
	fill_attribute_data(data, path, &st);
	FAIL(0, 1);
}

/* A read-only file or one open through a handle cannot be deleted, as on Windows. */
API BOOL DeleteFileW(const WCHAR *wname)
{
	char path[PATH_MAX];
	struct stat st;
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (stat(path, &st) != 0)
		FAIL(win32_error(errno, path), 0);
	if (S_ISDIR(st.st_mode) || !(st.st_mode & S_IWUSR))
		FAIL(ERROR_ACCESS_DENIED, 0);
	lock();
	int busy = open_elsewhere(st.st_dev, st.st_ino);
	int ok = !busy && unlink(path) == 0;
	err = busy ? ERROR_SHARING_VIOLATION : ok ? 0 : win32_error(errno, path);
	unlock();
	FAIL(err, ok);
}

/* Fails when the destination exists, as on Windows. */
API BOOL MoveFileW(const WCHAR *wsource, const WCHAR *wdestination)
{
	char source[PATH_MAX], destination[PATH_MAX];
	struct stat st;
	int err;
	if ((err = path_arg(wsource, source)) != 0 || (err = path_arg(wdestination, destination)) != 0)
		FAIL(err, 0);
	if (lstat(source, &st) != 0)
		FAIL(win32_error(errno, source), 0);
	if (lstat(destination, &st) == 0)
		FAIL(ERROR_ALREADY_EXISTS, 0);
	if (rename(source, destination) != 0)
		FAIL(win32_error(errno, destination), 0);
	FAIL(0, 1);
}

API BOOL CreateDirectoryW(const WCHAR *wname, void *security)
{
	char path[PATH_MAX];
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (mkdir(path, 0777) != 0)
		FAIL((errno == EEXIST) ? ERROR_ALREADY_EXISTS : (errno == ENOENT) ? ERROR_PATH_NOT_FOUND
			: win32_error(errno, path), 0);
	FAIL(0, 1);
}

API BOOL RemoveDirectoryW(const WCHAR *wname)
{
	char path[PATH_MAX];
	int err;
	if ((err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (rmdir(path) != 0)
		FAIL((errno == ENOTDIR) ? ERROR_DIRECTORY : win32_error(errno, path), 0);
	FAIL(0, 1);
}

API BOOL GetDiskFreeSpaceExW(const WCHAR *wname, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
	char path[PATH_MAX] = ".";
	struct statvfs sv;
	int err;
	if (wname && (err = path_arg(wname, path)) != 0)
		FAIL(err, 0);
	if (statvfs(path, &sv) != 0)
		FAIL(win32_error(errno, path), 0);
	if (freeToCaller)
		*freeToCaller = (uint64_t)sv.f_bavail * sv.f_frsize;
	if (total)
		*total = (uint64_t)sv.f_blocks * sv.f_frsize;
	if (totalFree)
		*totalFree = (uint64_t)sv.f_bfree * sv.f_frsize;
	FAIL(0, 1);
}

/* ---------------------------------------------------------------------------------------------- */
/* find                                                                                           */

static int lower(int c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }

/* Windows wildcard match: '*' any run, '?' one character, case-insensitive for ASCII. */
static int matches(const char *mask, const char *name)
{
	if (*mask == 0)
		return *name == 0;
	if (*mask == '*') {
		for (;; ++name) {
			if (matches(mask + 1, name))
				return 1;
			if (*name == 0)
				return 0;
		}
	}
	if (*name == 0)
		return 0;
	if (*mask == '?') {
		++name;
		while ((*name & 0xC0) == 0x80)
			++name;
		return matches(mask + 1, name);
	}
	return lower((unsigned char)*mask) == lower((unsigned char)*name) && matches(mask + 1, name + 1);
}

/* Fills data with the next entry that matches; returns 0 when there is none. "." and ".." are left
 * out, as on CE. */
static int next_match(struct find *f, unsigned char *data)
{
	struct dirent *e;
	while ((e = readdir(f->dir)) != NULL) {
		char full[PATH_MAX];
		struct stat st;
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || !matches(f->mask, e->d_name))
			continue;
		if ((size_t)snprintf(full, sizeof full, "%s/%s", f->path, e->d_name) >= sizeof full)
			continue;
		if (stat(full, &st) != 0 && lstat(full, &st) != 0)
			continue;
		memset(data, 0, FIND_DATA_SIZE);
		fill_attribute_data(data, full, &st);
		to_utf16(e->d_name, data + 40, FIND_NAME_MAX);
		return 1;
	}
	return 0;
}

static void free_find(struct find *f)
{
	if (f->dir)
		closedir(f->dir);
	free(f->mask);
	free(f->path);
}

API HANDLE FindFirstFileExW(const WCHAR *wmask, int infoLevel, unsigned char *data, int searchOp,
	void *filter, DWORD flags)
{
	char path[PATH_MAX];
	struct find f = { 0 };
	struct slot *s;
	int err;
	if ((err = path_arg(wmask, path)) != 0)
		FAIL(err, INVALID_HANDLE);
	if (infoLevel != 0 || searchOp != 0 || !data)
		FAIL(ERROR_INVALID_PARAMETER, INVALID_HANDLE);
	char *slash = strrchr(path, '/');
	const char *mask = slash ? slash + 1 : path;
	f.mask = strdup(strcmp(mask, "*.*") == 0 ? "*" : mask);
	f.path = slash ? strndup(path, (slash == path) ? 1 : (size_t)(slash - path)) : strdup(".");
	if (!f.mask || !f.path) {
		free_find(&f);
		FAIL(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE);
	}
	f.dir = opendir(f.path);
	if (!f.dir || !next_match(&f, data)) {
		err = !f.dir ? ((errno == ENOENT || errno == ENOTDIR) ? ERROR_PATH_NOT_FOUND
			: win32_error(errno, f.path)) : ERROR_FILE_NOT_FOUND;
		free_find(&f);
		FAIL(err, INVALID_HANDLE);
	}
	lock();
	HANDLE h = add_handle(H_FIND, &s);
	if (h)
		s->u.find = f;
	unlock();
	if (!h) {
		free_find(&f);
		FAIL(ERROR_NOT_ENOUGH_MEMORY, INVALID_HANDLE);
	}
	FAIL(0, h);
}

API BOOL FindNextFileW(HANDLE h, unsigned char *data)
{
	lock();
	struct slot *s = slot_of(h, H_FIND);
	struct find f = s ? s->u.find : (struct find){ 0 };
	unlock();
	if (!s)
		FAIL(ERROR_INVALID_HANDLE, 0);
	if (!next_match(&f, data))
		FAIL(ERROR_NO_MORE_FILES, 0);
	FAIL(0, 1);
}

API BOOL FindClose(HANDLE h)
{
	lock();
	struct slot *s = slot_of(h, H_FIND);
	if (!s) {
		unlock();
		FAIL(ERROR_INVALID_HANDLE, 0);
	}
	free_find(&s->u.find);
	s->kind = H_FREE;
	unlock();
	FAIL(0, 1);
}

/* ---------------------------------------------------------------------------------------------- */
/* hot keys                                                                                       */

struct hotkey { void *hwnd; int id; unsigned modifiers, vk; };

static pthread_mutex_t g_hotkey_lock = PTHREAD_MUTEX_INITIALIZER;
static struct hotkey *g_hotkeys;
static size_t g_hotkey_count, g_hotkey_capacity;

API BOOL RegisterHotKey(void *hwnd, int id, unsigned modifiers, unsigned vk)
{
	size_t i, self = (size_t)-1;
	pthread_mutex_lock(&g_hotkey_lock);
	for (i = 0; i < g_hotkey_count; ++i) {
		struct hotkey *k = &g_hotkeys[i];
		if (k->hwnd == hwnd && k->id == id)
			self = i;
		else if (k->vk == vk && (k->modifiers & ~MOD_KEYUP) == (modifiers & ~MOD_KEYUP)) {
			pthread_mutex_unlock(&g_hotkey_lock);
			FAIL(ERROR_HOTKEY_ALREADY_REGISTERED, 0);
		}
	}
	if (self == (size_t)-1) {
		if (g_hotkey_count == g_hotkey_capacity) {
			size_t n = g_hotkey_capacity ? g_hotkey_capacity * 2 : 16;
			struct hotkey *grown = realloc(g_hotkeys, n * sizeof *grown);
			if (!grown) {
				pthread_mutex_unlock(&g_hotkey_lock);
				FAIL(ERROR_NOT_ENOUGH_MEMORY, 0);
			}
			g_hotkeys = grown;
			g_hotkey_capacity = n;
		}
		self = g_hotkey_count++;
	}
	g_hotkeys[self] = (struct hotkey){ hwnd, id, modifiers, vk };
	pthread_mutex_unlock(&g_hotkey_lock);
	FAIL(0, 1);
}

API BOOL UnregisterHotKey(void *hwnd, int id)
{
	pthread_mutex_lock(&g_hotkey_lock);
	for (size_t i = 0; i < g_hotkey_count; ++i) {
		if (g_hotkeys[i].hwnd == hwnd && g_hotkeys[i].id == id) {
			g_hotkeys[i] = g_hotkeys[--g_hotkey_count];
			pthread_mutex_unlock(&g_hotkey_lock);
			FAIL(0, 1);
		}
	}
	pthread_mutex_unlock(&g_hotkey_lock);
	FAIL(ERROR_HOTKEY_NOT_REGISTERED, 0);
}

/* See the top of this file. */
API int StubFindHotKey(void *hwnd, unsigned vk, unsigned modifiers, int *id, unsigned *registered)
{
	int found = 0;
	pthread_mutex_lock(&g_hotkey_lock);
	for (size_t i = 0; i < g_hotkey_count && !found; ++i) {
		struct hotkey *k = &g_hotkeys[i];
		if (k->hwnd == hwnd && k->vk == vk && (k->modifiers & ~MOD_KEYUP) == (modifiers & ~MOD_KEYUP)) {
			found = 1;
			if (id)
				*id = k->id;
			if (registered)
				*registered = k->modifiers;
		}
	}
	pthread_mutex_unlock(&g_hotkey_lock);
	return found;
}

/* ---------------------------------------------------------------------------------------------- */
/* devices: the power manager "PMX0:" and the serial ports                                       */

static uint32_t get32(const unsigned char *p)
{
	return (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
}

/* A named event, created (or opened, if it exists) with a handle that its creator keeps. */
static HANDLE named_event(const char *name, int manual)
{
	WCHAR wname[80];
	to_utf16(name, (unsigned char *)wname, sizeof wname / sizeof *wname);
	return CreateEventW(NULL, manual, 0, wname);
}

#define PMX_HEADER 12             /* size, access handle, process id */
#define PMX_NOTIFICATION 0x216    /* size, process id, timeout, event name (260 UTF-16 units) */
#define PMX_CONFIG 60
#define PMX_NAME_UNITS 260

enum pmx_function {
	PMX_ENABLE = 0x802, PMX_DISABLE, PMX_SET_IDLE_TIMEOUT, PMX_RESET_IDLE_TIMEOUT, PMX_POWER_OFF,
	PMX_DISPOSE, PMX_SET_CONFIGURATION, PMX_GET_CONFIGURATION, PMX_GET_PERMIT_POWER_OFF,
	PMX_SET_PERMIT_POWER_OFF, PMX_FORCE_PERMIT_POWER_OFF, PMX_REGISTER_NOTIFICATION,
	PMX_DEREGISTER_NOTIFICATION, PMX_REGISTER_APPLICATION, PMX_DEREGISTER_APPLICATION,
	PMX_SET_DEVICELOCK_STATE, PMX_GET_DEVICELOCK_STATE, PMX_SET_PERMIT_AUTO_POWER_OFF,
	PMX_GET_PERMIT_AUTO_POWER_OFF, PMX_FORCE_PERMIT_AUTO_POWER_OFF
};

struct pmx_notification {
	char name[64];
	HANDLE handled;               /* the driver's handle to the notification's event */
	struct pmx_notification *next;
};

static pthread_mutex_t g_pmx_lock = PTHREAD_MUTEX_INITIALIZER;
static HANDLE g_pmx_inactivity, g_pmx_power_on, g_pmx_power_down;
static uint32_t g_pmx_next_id;
static int g_pmx_enabled, g_pmx_permit = 1, g_pmx_auto_permit = 1, g_pmx_lock_enabled, g_pmx_lock_visible;
static int32_t g_pmx_idle_timeout;
static unsigned char g_pmx_config[PMX_CONFIG];
static struct pmx_notification *g_pmx_notifications;

/* The first open loads the driver: it creates the service's events and keeps them open. */
static HANDLE pmx_open(void)
{
	struct slot *s;
	pthread_mutex_lock(&g_pmx_lock);
	if (!g_pmx_inactivity)
		g_pmx_inactivity = named_event("POWER_WATCHER_EVENT_INACTIVITY", 1);
	if (!g_pmx_power_on)
		g_pmx_power_on = named_event("POWER_WATCHER_EVENT_POWER_ON", 1);
	if (!g_pmx_power_down)
		g_pmx_power_down = named_event("POWER_WATCHER_EVENT_POWER_DOWN", 1);
	int loaded = g_pmx_inactivity && g_pmx_power_on && g_pmx_power_down;
	pthread_mutex_unlock(&g_pmx_lock);
	if (!loaded)
		return INVALID_HANDLE;
	lock();
	HANDLE h = add_handle(H_DEVICE, &s);
	unlock();
	FAIL(h ? 0 : ERROR_NOT_ENOUGH_MEMORY, h ? h : INVALID_HANDLE);
}

/* Writes the 8-byte answer {size, flag} of the permit queries. */
static void put_flag(unsigned char *out, int flag)
{
	put32(out, 8);
	put32(out + 4, flag != 0);
}

static BOOL pmx_ioctl(DWORD code, const unsigned char *in, DWORD inSize, unsigned char *out, DWORD outSize,
	DWORD *returned)
{
	const unsigned char *request = in ? in + PMX_HEADER : NULL;
	DWORD length = 0;
	int err = 0;
	if ((code & 0xFFFFC003u) != 0x80000000u)
		FAIL(ERROR_NOT_SUPPORTED, 0);
	if (!in || inSize < PMX_HEADER)
		FAIL(ERROR_INVALID_PARAMETER, 0);
#define NEED_IN(n) if (inSize < PMX_HEADER + (n)) { err = ERROR_INVALID_PARAMETER; break; }
#define NEED_OUT(n) if (!out || outSize < (n)) { err = ERROR_INSUFFICIENT_BUFFER; break; }
	pthread_mutex_lock(&g_pmx_lock);
	switch ((code >> 2) & 0xFFF) {
	case PMX_REGISTER_APPLICATION:
		NEED_OUT(PMX_HEADER);
		put32(out, PMX_HEADER);
		put32(out + 4, ++g_pmx_next_id);
		put32(out + 8, get32(in + 8));
		length = PMX_HEADER;
		break;
	case PMX_DEREGISTER_APPLICATION:
	case PMX_DISPOSE:
	case PMX_RESET_IDLE_TIMEOUT:
		break;
	case PMX_ENABLE:
	case PMX_DISABLE:
		g_pmx_enabled = ((code >> 2) & 0xFFF) == PMX_ENABLE;
		break;
	case PMX_SET_IDLE_TIMEOUT:
		NEED_IN(8);
		g_pmx_idle_timeout = (int32_t)get32(request + 4);
		break;
	case PMX_POWER_OFF:
		EventModify(g_pmx_power_down, EVENT_PULSE);
		break;
	case PMX_SET_CONFIGURATION:
		NEED_IN(PMX_CONFIG);
		memcpy(g_pmx_config, request, PMX_CONFIG);
		break;
	case PMX_GET_CONFIGURATION:
		NEED_OUT(PMX_CONFIG);
		memcpy(out, g_pmx_config, PMX_CONFIG);
		put32(out, PMX_CONFIG);
		length = PMX_CONFIG;
		break;
	case PMX_SET_PERMIT_POWER_OFF:
	case PMX_SET_PERMIT_AUTO_POWER_OFF:
		NEED_IN(8);
		*(((code >> 2) & 0xFFF) == PMX_SET_PERMIT_POWER_OFF ? &g_pmx_permit : &g_pmx_auto_permit)
			= get32(request + 4) != 0;
		break;
	case PMX_FORCE_PERMIT_POWER_OFF:
		g_pmx_permit = 1;
		break;
	case PMX_FORCE_PERMIT_AUTO_POWER_OFF:
		g_pmx_auto_permit = 1;
		break;
	case PMX_GET_PERMIT_POWER_OFF:
	case PMX_GET_PERMIT_AUTO_POWER_OFF:
		NEED_OUT(8);
		put_flag(out, ((code >> 2) & 0xFFF) == PMX_GET_PERMIT_POWER_OFF ? g_pmx_permit : g_pmx_auto_permit);
		length = 8;
		break;
	case PMX_SET_DEVICELOCK_STATE:    /* size, which to change (1 enabled, 2 visible), enabled, visible */
		NEED_IN(16);
		if (get32(request + 4) & 1)
			g_pmx_lock_enabled = get32(request + 8) != 0;
		if (get32(request + 4) & 2)
			g_pmx_lock_visible = get32(request + 12) != 0;
		break;
	case PMX_GET_DEVICELOCK_STATE:
		NEED_OUT(16);
		put32(out, 16);
		put32(out + 4, 0);
		put32(out + 8, g_pmx_lock_enabled);
		put32(out + 12, g_pmx_lock_visible);
		length = 16;
		break;
	case PMX_REGISTER_NOTIFICATION: {
		NEED_IN(PMX_NOTIFICATION);
		NEED_OUT(PMX_NOTIFICATION);
		struct pmx_notification *n = calloc(1, sizeof *n);
		if (!n) {
			err = ERROR_NOT_ENOUGH_MEMORY;
			break;
		}
		snprintf(n->name, sizeof n->name, "POWER_WATCHER_EVENT_POWER_DOWN_HANDLED_%u", (unsigned)++g_pmx_next_id);
		n->handled = named_event(n->name, 0);
		if (!n->handled) {
			free(n);
			err = ERROR_NOT_ENOUGH_MEMORY;
			break;
		}
		n->next = g_pmx_notifications;
		g_pmx_notifications = n;
		memcpy(out, request, PMX_NOTIFICATION);
		to_utf16(n->name, out + 12, PMX_NAME_UNITS);
		length = PMX_NOTIFICATION;
		break;
	}
	case PMX_DEREGISTER_NOTIFICATION: {
		WCHAR wname[PMX_NAME_UNITS + 1];
		char name[4 * PMX_NAME_UNITS];
		struct pmx_notification **p = &g_pmx_notifications;
		NEED_IN(PMX_NOTIFICATION);
		memcpy(wname, request + 12, 2 * PMX_NAME_UNITS);
		wname[PMX_NAME_UNITS] = 0;
		if (to_utf8(wname, name, sizeof name, 0) != 0) {
			err = ERROR_INVALID_PARAMETER;
			break;
		}
		while (*p && strcmp((*p)->name, name) != 0)
			p = &(*p)->next;
		if (!*p) {
			err = ERROR_FILE_NOT_FOUND;
			break;
		}
		struct pmx_notification *n = *p;
		*p = n->next;
		CloseHandle(n->handled);
		free(n);
		break;
	}
	default:
		err = ERROR_NOT_SUPPORTED;
		break;
	}
#undef NEED_IN
#undef NEED_OUT
	pthread_mutex_unlock(&g_pmx_lock);
	if (err)
		FAIL(err, 0);
	if (returned)
		*returned = length;
	FAIL(0, 1);
}

#define IOCTL_SERIAL_SUPPLY 0x001B2000u          /* CTL_CODE(FILE_DEVICE_SERIAL_PORT, 0x800, 0, 0) */
#define IOCTL_SERIAL_ALLOW_POWER_OFF 0x80002000u /* CTL_CODE(0x8000, 0x800, 0, 0) */

struct serial_line {
	dev_t rdev;
	int supply, allow_power_off;
	struct serial_line *next;
};

static pthread_mutex_t g_serial_lock = PTHREAD_MUTEX_INITIALIZER;
static struct serial_line *g_serial_lines;

static BOOL serial_ioctl(int fd, DWORD code, const unsigned char *in, DWORD inSize, unsigned char *out,
	DWORD outSize, DWORD *returned)
{
	struct stat st;
	struct serial_line *l;
	if (fstat(fd, &st) != 0)
		FAIL(win32_error(errno, NULL), 0);
	if (code != IOCTL_SERIAL_SUPPLY && code != IOCTL_SERIAL_ALLOW_POWER_OFF)
		FAIL(ERROR_NOT_SUPPORTED, 0);
	if (code == IOCTL_SERIAL_SUPPLY && (!in || inSize < 1) && (!out || outSize < 1))
		FAIL(ERROR_INVALID_PARAMETER, 0);
	pthread_mutex_lock(&g_serial_lock);
	for (l = g_serial_lines; l && l->rdev != st.st_rdev; l = l->next)
		;
	if (!l && (l = calloc(1, sizeof *l)) != NULL) {
		l->rdev = st.st_rdev;
		l->next = g_serial_lines;
		g_serial_lines = l;
	}
	if (!l) {
		pthread_mutex_unlock(&g_serial_lock);
		FAIL(ERROR_NOT_ENOUGH_MEMORY, 0);
	}
	if (code == IOCTL_SERIAL_ALLOW_POWER_OFF) {
		l->allow_power_off = 1;
	} else {
		if (in && inSize >= 1)
			l->supply = in[0] != 0;
		if (out && outSize >= 1) {
			out[0] = (unsigned char)l->supply;
			if (returned)
				*returned = 1;
		}
	}
	pthread_mutex_unlock(&g_serial_lock);
	FAIL(0, 1);
}

API BOOL DeviceIoControl(HANDLE h, DWORD code, const unsigned char *in, DWORD inSize, unsigned char *out,
	DWORD outSize, DWORD *returned, void *overlapped)
{
	lock();
	struct slot *s = any_slot(h);
	enum kind kind = s ? s->kind : H_FREE;
	int fd = (kind == H_FILE) ? s->u.file.fd : -1;
	unlock();
	if (returned)
		*returned = 0;
	if (kind == H_DEVICE)
		return pmx_ioctl(code, in, inSize, out, outSize, returned);
	if (kind == H_FILE && isatty(fd))
		return serial_ioctl(fd, code, in, inSize, out, outSize, returned);
	FAIL((kind == H_FILE) ? ERROR_NOT_SUPPORTED : ERROR_INVALID_HANDLE, 0);
}

/* ---------------------------------------------------------------------------------------------- */
/* serial ports                                                                                   */

/* The descriptor of a file handle that is a terminal, or -1 (errno set). */
static int tty_fd(HANDLE h)
{
	int fd = file_fd(h, 0);
	if (fd >= 0 && !isatty(fd))
		FAIL(ERROR_INVALID_HANDLE, -1);
	return fd;
}

static speed_t to_speed(uint32_t baud)
{
	switch (baud) {
	case 110: return B110;
	case 300: return B300;
	case 600: return B600;
	case 1200: return B1200;
	case 2400: return B2400;
	case 4800: return B4800;
	case 9600: return B9600;
	case 19200: return B19200;
	case 38400: return B38400;
	case 57600: return B57600;
	case 115200: return B115200;
	case 230400: return B230400;
	default: return (speed_t)-1;
	}
}

/* The Win32 DCB (28 bytes): 4 BaudRate, 8 flag bits (1 fParity, 2 fOutxCtsFlow, 4-5 fDtrControl,
 * 8 fOutX, 9 fInX, 12-13 fRtsControl), 18 ByteSize, 19 Parity, 20 StopBits, 21 XonChar,
 * 22 XoffChar. The port becomes raw; DTR and RTS follow fDtrControl and fRtsControl where the
 * device has them. */
API BOOL SetCommState(HANDLE h, const unsigned char *dcb)
{
	static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
	static const tcflag_t parities[] = { 0, PARENB | PARODD, PARENB, PARENB | PARODD | CMSPAR, PARENB | CMSPAR };
	struct termios t;
	int fd = tty_fd(h);
	if (fd < 0)
		return 0;
	uint32_t flags = dcb ? get32(dcb + 8) : 0;
	speed_t speed = dcb ? to_speed(get32(dcb + 4)) : (speed_t)-1;
	if (!dcb || speed == (speed_t)-1 || dcb[18] < 5 || dcb[18] > 8 || dcb[19] > 4 || dcb[20] > 2)
		FAIL(ERROR_INVALID_PARAMETER, 0);
	if (tcgetattr(fd, &t) != 0)
		FAIL(win32_error(errno, NULL), 0);
	cfmakeraw(&t);
	t.c_cflag &= ~(tcflag_t)(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB | CRTSCTS);
	t.c_cflag |= CLOCAL | CREAD | sizes[dcb[18] - 5] | parities[dcb[19]] | (dcb[20] ? CSTOPB : 0);
	if ((flags & (1u << 2)) || ((flags >> 12) & 3) == 2)
		t.c_cflag |= CRTSCTS;
	t.c_iflag |= ((flags & 2) ? INPCK : 0) | ((flags & (1u << 8)) ? IXON : 0) | ((flags & (1u << 9)) ? IXOFF : 0);
	t.c_cc[VSTART] = dcb[21];
	t.c_cc[VSTOP] = dcb[22];
	t.c_cc[VMIN] = 1;
	t.c_cc[VTIME] = 0;
	cfsetispeed(&t, speed);
	cfsetospeed(&t, speed);
	if (tcsetattr(fd, TCSANOW, &t) != 0)
		FAIL(win32_error(errno, NULL), 0);
	int dtr = TIOCM_DTR, rts = TIOCM_RTS;
	if (((flags >> 4) & 3) != 2)
		ioctl(fd, ((flags >> 4) & 3) ? TIOCMBIS : TIOCMBIC, &dtr);
	if (((flags >> 12) & 3) < 2)
		ioctl(fd, ((flags >> 12) & 3) ? TIOCMBIS : TIOCMBIC, &rts);
	FAIL(0, 1);
}

/* No line errors are seen here (*errors = 0). COMSTAT (12 bytes): 0 flags, 4 cbInQue, 8 cbOutQue. */
API BOOL ClearCommError(HANDLE h, DWORD *errors, unsigned char *comstat)
{
	int in = 0, out = 0;
	int fd = tty_fd(h);
	if (fd < 0)
		return 0;
	if (ioctl(fd, FIONREAD, &in) != 0 || ioctl(fd, TIOCOUTQ, &out) != 0)
		FAIL(win32_error(errno, NULL), 0);
	if (errors)
		*errors = 0;
	if (comstat) {
		put32(comstat, 0);
		put32(comstat + 4, (uint32_t)in);
		put32(comstat + 8, (uint32_t)out);
	}
	FAIL(0, 1);
}

/* MS_CTS_ON 0x10, MS_DSR_ON 0x20, MS_RING_ON 0x40, MS_RLSD_ON 0x80. */
API BOOL GetCommModemStatus(HANDLE h, DWORD *status)
{
	int lines;
	int fd = tty_fd(h);
	if (fd < 0)
		return 0;
	if (ioctl(fd, TIOCMGET, &lines) != 0)
		FAIL(win32_error(errno, NULL), 0);
	*status = ((lines & TIOCM_CTS) ? 0x10 : 0) | ((lines & TIOCM_DSR) ? 0x20 : 0)
		| ((lines & TIOCM_RNG) ? 0x40 : 0) | ((lines & TIOCM_CAR) ? 0x80 : 0);
	FAIL(0, 1);
}

/* SETRTS 3, CLRRTS 4, SETDTR 5, CLRDTR 6. */
API BOOL EscapeCommFunction(HANDLE h, DWORD func)
{
	int fd = tty_fd(h);
	if (fd < 0)
		return 0;
	if (func < 3 || func > 6)
		FAIL(ERROR_INVALID_PARAMETER, 0);
	int line = (func <= 4) ? TIOCM_RTS : TIOCM_DTR;
	if (ioctl(fd, (func & 1) ? TIOCMBIS : TIOCMBIC, &line) != 0)
		FAIL(win32_error(errno, NULL), 0);
	FAIL(0, 1);
}

/* ---------------------------------------------------------------------------------------------- */
/* shell windows                                                                                  */

#define SWP_NOSIZE 0x01
#define SWP_NOMOVE 0x02
#define SWP_SHOWWINDOW 0x40
#define SWP_HIDEWINDOW 0x80
#define SPI_SETWORKAREA 47
#define SPI_GETWORKAREA 48
#define WINDOW_HANDLE_BASE 0x7E000000

struct window { const char *name; int32_t x, y, cx, cy; int visible; };

static pthread_mutex_t g_window_lock = PTHREAD_MUTEX_INITIALIZER;
static struct window g_windows[] = { { "HHTaskBar", 0, 0, 0, 0, 1 }, { "DesktopExplorerWindow", 0, 0, 0, 0, 1 } };
static int32_t g_work_area[4];   /* left, top, right, bottom */

static struct window *window_of(HANDLE hwnd)
{
	intptr_t i = ((intptr_t)hwnd - WINDOW_HANDLE_BASE) / 4;
	if ((intptr_t)hwnd < WINDOW_HANDLE_BASE || ((intptr_t)hwnd & 3) || i >= (intptr_t)(sizeof g_windows / sizeof *g_windows))
		return NULL;
	return &g_windows[i];
}

/* Finds a shell window by its class name; the window name is not looked at. */
API HANDLE FindWindowW(const WCHAR *wclass, const WCHAR *wname)
{
	char name[64];
	if (!wclass || to_utf8(wclass, name, sizeof name, 0) != 0)
		FAIL(ERROR_INVALID_PARAMETER, NULL);
	for (size_t i = 0; i < sizeof g_windows / sizeof *g_windows; ++i)
		if (strcasecmp(g_windows[i].name, name) == 0)
			FAIL(0, (HANDLE)(intptr_t)(WINDOW_HANDLE_BASE + 4 * i));
	FAIL(ERROR_FILE_NOT_FOUND, NULL);
}

API BOOL SetWindowPos(HANDLE hwnd, HANDLE after, int32_t x, int32_t y, int32_t cx, int32_t cy, DWORD flags)
{
	struct window *w = window_of(hwnd);
	if (!w)
		FAIL(ERROR_INVALID_WINDOW_HANDLE, 0);
	pthread_mutex_lock(&g_window_lock);
	if (!(flags & SWP_NOMOVE)) {
		w->x = x;
		w->y = y;
	}
	if (!(flags & SWP_NOSIZE)) {
		w->cx = cx;
		w->cy = cy;
	}
	if (flags & SWP_SHOWWINDOW)
		w->visible = 1;
	if (flags & SWP_HIDEWINDOW)
		w->visible = 0;
	pthread_mutex_unlock(&g_window_lock);
	FAIL(0, 1);
}

API BOOL IsWindowVisible(HANDLE hwnd)
{
	struct window *w = window_of(hwnd);
	if (!w)
		FAIL(ERROR_INVALID_WINDOW_HANDLE, 0);
	pthread_mutex_lock(&g_window_lock);
	int visible = w->visible;
	pthread_mutex_unlock(&g_window_lock);
	FAIL(0, visible);
}

/* The work area is a RECT (16 bytes: left, top, right, bottom). */
API BOOL SystemParametersInfoW(DWORD action, DWORD param, void *data, DWORD winIni)
{
	if ((action != SPI_SETWORKAREA && action != SPI_GETWORKAREA) || !data)
		FAIL(ERROR_INVALID_PARAMETER, 0);
	pthread_mutex_lock(&g_window_lock);
	if (action == SPI_SETWORKAREA)
		memcpy(g_work_area, data, sizeof g_work_area);
	else
		memcpy(data, g_work_area, sizeof g_work_area);
	pthread_mutex_unlock(&g_window_lock);
	FAIL(0, 1);
}

/* ---------------------------------------------------------------------------------------------- */
/* services (strings are UTF-8: see the top of this file)                                         */

#define SERVICE_HANDLE_BASE 0x5E000000
#define SERVICE_INIT_STOPPED 1
#define SERVICE_STATE_OFF 0
#define SERVICE_STATE_ON 1
#define IOCTL_SERVICE_START 0x01040004u   /* CTL_CODE(FILE_DEVICE_SERVICE 260, 1, 0, 0) */
#define IOCTL_SERVICE_STOP 0x01040008u
#define IOCTL_SERVICE_STATUS 0x01040020u

struct service {
	char name[40];                /* "<type><index>:" */
	char *type, *dll;
	int state;
	intptr_t handle;
	struct service *next;
};

static pthread_mutex_t g_service_lock = PTHREAD_MUTEX_INITIALIZER;
static struct service *g_services;
static intptr_t g_service_count;

/* Call with g_service_lock held. */
static struct service *service_by_handle(HANDLE h)
{
	struct service *v;
	for (v = g_services; v && v->handle != (intptr_t)h; v = v->next)
		;
	return v;
}

API HANDLE RegisterService(const char *type, DWORD index, const char *dll, DWORD info)
{
	struct service *v;
	char name[40];
	if (!type || !*type || !dll || snprintf(name, sizeof name, "%s%u:", type, (unsigned)index) >= (int)sizeof name)
		FAIL(ERROR_INVALID_PARAMETER, NULL);
	pthread_mutex_lock(&g_service_lock);
	for (v = g_services; v && strcasecmp(v->name, name) != 0; v = v->next)
		;
	if (v) {
		pthread_mutex_unlock(&g_service_lock);
		FAIL(ERROR_ALREADY_EXISTS, NULL);
	}
	v = calloc(1, sizeof *v);
	if (!v || !(v->type = strdup(type)) || !(v->dll = strdup(dll))) {
		if (v)
			free(v->type);
		free(v);
		pthread_mutex_unlock(&g_service_lock);
		FAIL(ERROR_NOT_ENOUGH_MEMORY, NULL);
	}
	strcpy(v->name, name);
	v->state = (info & SERVICE_INIT_STOPPED) ? SERVICE_STATE_OFF : SERVICE_STATE_ON;
	v->handle = SERVICE_HANDLE_BASE + 4 * ++g_service_count;
	v->next = g_services;
	g_services = v;
	pthread_mutex_unlock(&g_service_lock);
	FAIL(0, (HANDLE)v->handle);
}

API intptr_t DeregisterService(HANDLE h)
{
	struct service **p;
	pthread_mutex_lock(&g_service_lock);
	for (p = &g_services; *p && (*p)->handle != (intptr_t)h; p = &(*p)->next)
		;
	struct service *v = *p;
	if (v)
		*p = v->next;
	pthread_mutex_unlock(&g_service_lock);
	if (!v)
		FAIL(ERROR_INVALID_HANDLE, 0);
	free(v->type);
	free(v->dll);
	free(v);
	FAIL(0, 1);
}

/* name: "<type><index>:". The dll name goes to dllName as UTF-16, at most *dllChars units. */
API HANDLE GetServiceHandle(const char *name, unsigned char *dllName, DWORD *dllChars)
{
	struct service *v;
	if (!name)
		FAIL(ERROR_INVALID_PARAMETER, INVALID_HANDLE);
	pthread_mutex_lock(&g_service_lock);
	for (v = g_services; v && strcasecmp(v->name, name) != 0; v = v->next)
		;
	HANDLE h = v ? (HANDLE)v->handle : INVALID_HANDLE;
	if (v && dllName && dllChars && *dllChars > 0)
		to_utf16(v->dll, dllName, *dllChars);
	pthread_mutex_unlock(&g_service_lock);
	FAIL(v ? 0 : ERROR_FILE_NOT_FOUND, h);
}

/* Starts the service registered with that type; there is no registry to load one from. */
API HANDLE ActivateService(const char *type, DWORD clientInfo)
{
	struct service *v;
	if (!type)
		FAIL(ERROR_INVALID_PARAMETER, NULL);
	pthread_mutex_lock(&g_service_lock);
	for (v = g_services; v && strcasecmp(v->type, type) != 0; v = v->next)
		;
	if (v)
		v->state = SERVICE_STATE_ON;
	HANDLE h = v ? (HANDLE)v->handle : NULL;
	pthread_mutex_unlock(&g_service_lock);
	FAIL(v ? 0 : ERROR_FILE_NOT_FOUND, h);
}

API intptr_t ServiceIoControl(HANDLE h, DWORD code, const void *in, DWORD inSize, unsigned char *out, DWORD outSize,
	DWORD *returned, void *overlapped)
{
	int err = 0;
	pthread_mutex_lock(&g_service_lock);
	struct service *v = service_by_handle(h);
	if (returned)
		*returned = 0;
	if (!v)
		err = ERROR_INVALID_HANDLE;
	else if (code == IOCTL_SERVICE_START || code == IOCTL_SERVICE_STOP)
		v->state = (code == IOCTL_SERVICE_START) ? SERVICE_STATE_ON : SERVICE_STATE_OFF;
	else if (code != IOCTL_SERVICE_STATUS)
		err = ERROR_NOT_SUPPORTED;
	else if (!out || outSize < 4)
		err = ERROR_INSUFFICIENT_BUFFER;
	else {
		put32(out, (uint32_t)v->state);
		if (returned)
			*returned = 4;
	}
	pthread_mutex_unlock(&g_service_lock);
	FAIL(err, !err);
}
