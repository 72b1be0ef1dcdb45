/*
 * coredll stand-in: a small replacement for Windows CE's coredll.dll, so that the P/Invoke calls of
 * Ralranor.Native.WinApi and CalbeDor.WinApi run under Mono on Linux. It is not Microsoft's code; it
 * is written from what the callers need.
 *
 * Built by the normal `dotnet build` (stubs/coredll/coredll.targets, imported by
 * 006_Ralranor/Ralranor.csproj) with gcc into libcoredll.so, copied beside every assembly that uses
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
 * Not here (the CE platform calls of a later issue): DeviceIoControl, FindWindow, SetWindowPos,
 * SystemParametersInfo and the service calls.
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
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/xattr.h>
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

enum kind { H_FREE, H_EVENT, H_SEMAPHORE, H_FILE, H_FIND };

struct kobj {                 /* event or semaphore */
	enum kind type;
	int refs;                 /* handles plus running waits */
	char *name;               /* NULL when unnamed */
	int manual, signaled;     /* event */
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

/* SetEvent and ResetEvent are macros on CE: EventModify(h, EVENT_SET) and (h, EVENT_RESET). */
API BOOL EventModify(HANDLE h, DWORD func)
{
	lock();
	struct slot *s = slot_of(h, H_EVENT);
	if (!s || (func != EVENT_SET && func != EVENT_RESET)) {
		unlock();
		FAIL(s ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE, 0);
	}
	s->u.obj->signaled = (func == EVENT_SET);
	if (func == EVENT_SET)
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
			for (i = 0; i < count && !is_signaled(objs[i]); ++i)
				;
			if (i < count) {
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
	int err, flags, fd;
	if ((err = path_arg(wname, path)) != 0)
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
	fd = open(path, flags | O_CLOEXEC, (attributes & FILE_ATTRIBUTE_READONLY) ? 0444 : 0666);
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

/* Events, semaphores and files; a find search is ended by FindClose. */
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
	else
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
