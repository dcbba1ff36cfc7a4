/*
 * STAND-IN for the Windows host (user32.dll, gdi32.dll, shell32.dll) under Mono on Linux.
 * It is not Windows: it answers only the entry points the project calls, so that the code runs.
 * Device contexts are fake handles, UpdateLayeredWindow draws nothing and returns success,
 * window longs and window properties live in a table, EnumWindows walks the windows that carry
 * a property, SendMessage delivers nothing and returns 0, and SHGetFileInfo hands back a GDI+
 * bitmap (the handle Mono's Icon.FromHandle takes). Mono reaches it through the dllmap entries in
 * the <assembly>.config files beside the assemblies.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>

typedef void *HANDLE;
typedef int (*EnumProc)(HANDLE hwnd, int lParam);

#define MAX_ENTRIES 1024

struct entry { HANDLE hwnd; char name[128]; intptr_t value; int used; };
static struct entry props[MAX_ENTRIES];
static struct entry longs[MAX_ENTRIES];
static intptr_t next_dc = 0x1000;

static struct entry *find(struct entry *table, HANDLE hwnd, const char *name, int create)
{
	struct entry *free_slot = NULL;
	for (int i = 0; i < MAX_ENTRIES; i++) {
		if (table[i].used && table[i].hwnd == hwnd && strcmp(table[i].name, name) == 0)
			return &table[i];
		if (!table[i].used && !free_slot)
			free_slot = &table[i];
	}
	if (create && free_slot) {
		free_slot->used = 1;
		free_slot->hwnd = hwnd;
		strncpy(free_slot->name, name, sizeof free_slot->name - 1);
		free_slot->value = 0;
	}
	return create ? free_slot : NULL;
}

/* gdi32 / user32 device contexts */
HANDLE GetDC(HANDLE hwnd) { return (HANDLE)(next_dc++); }
int ReleaseDC(HANDLE hwnd, HANDLE dc) { return 1; }
HANDLE CreateCompatibleDC(HANDLE dc) { return (HANDLE)(next_dc++); }
int DeleteDC(HANDLE dc) { return 1; }
HANDLE SelectObject(HANDLE dc, HANDLE obj) { return NULL; }
int UpdateLayeredWindow(HANDLE hwnd, HANDLE dst, void *pos, void *size, HANDLE src, void *srcpos,
	int key, void *blend, int flags) { return 1; }

/* DeleteObject frees the GDI+ bitmap that Bitmap.GetHbitmap made. */
int DeleteObject(HANDLE obj)
{
	static int (*dispose)(HANDLE);
	if (!dispose) {
		void *gdip = dlopen("libgdiplus.so.0", RTLD_LAZY);
		if (gdip) dispose = (int (*)(HANDLE))dlsym(gdip, "GdipDisposeImage");
	}
	if (obj && dispose) dispose(obj);
	return 1;
}

/* window longs */
int GetWindowLong(HANDLE hwnd, int index)
{
	char key[16]; snprintf(key, sizeof key, "%d", index);
	struct entry *e = find(longs, hwnd, key, 0);
	return e ? (int)e->value : 0;
}
int SetWindowLong(HANDLE hwnd, int index, int value)
{
	char key[16]; snprintf(key, sizeof key, "%d", index);
	struct entry *e = find(longs, hwnd, key, 1);
	int old = e ? (int)e->value : 0;
	if (e) e->value = value;
	return old;
}

/* window properties (names arrive as UTF-16 from the W entry points) */
static void narrow(const uint16_t *w, char *out, size_t n)
{
	size_t i = 0;
	for (; w && w[i] && i < n - 1; i++) out[i] = (char)w[i];
	out[i] = 0;
}
int SetPropW(HANDLE hwnd, const uint16_t *name, HANDLE data)
{
	char key[128]; narrow(name, key, sizeof key);
	struct entry *e = find(props, hwnd, key, 1);
	if (!e) return 0;
	e->value = (intptr_t)data;
	return 1;
}
HANDLE GetPropW(HANDLE hwnd, const uint16_t *name)
{
	char key[128]; narrow(name, key, sizeof key);
	struct entry *e = find(props, hwnd, key, 0);
	return e ? (HANDLE)e->value : NULL;
}
HANDLE RemovePropW(HANDLE hwnd, const uint16_t *name)
{
	char key[128]; narrow(name, key, sizeof key);
	struct entry *e = find(props, hwnd, key, 0);
	if (!e) return NULL;
	e->used = 0;
	return (HANDLE)e->value;
}

/* EnumWindows: every window that carries a property, each once */
int EnumWindows(EnumProc proc, int lParam)
{
	HANDLE seen[MAX_ENTRIES]; int n = 0;
	for (int i = 0; i < MAX_ENTRIES; i++) {
		if (!props[i].used) continue;
		int dup = 0;
		for (int j = 0; j < n; j++) if (seen[j] == props[i].hwnd) dup = 1;
		if (dup) continue;
		seen[n++] = props[i].hwnd;
		if (!proc(props[i].hwnd, lParam)) break;
	}
	return 1;
}
int EnumChildWindows(HANDLE parent, EnumProc proc, int lParam) { return 1; }
int EnumThreadWindows(unsigned thread, EnumProc proc, int lParam) { return 1; }
int GetClassName(HANDLE hwnd, uint16_t *buf, int max) { if (max > 0) buf[0] = 0; return 0; }
intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t SendMessageW(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam) { return 0; }
int Shell_NotifyIcon(int cmd, void *data) { return 1; }

/* SHGetFileInfo: a blank 32x32 (16x16 when small) GDI+ bitmap as the icon handle */
struct shfileinfo { HANDLE hIcon; HANDLE iIcon; unsigned attrs; };
HANDLE SHGetFileInfo(const char *path, unsigned attrs, struct shfileinfo *info, unsigned size, unsigned flags)
{
	static int (*create)(int, int, int, int, void *, HANDLE *);
	if (!create) {
		void *gdip = dlopen("libgdiplus.so.0", RTLD_LAZY);
		if (gdip) create = (int (*)(int, int, int, int, void *, HANDLE *))dlsym(gdip, "GdipCreateBitmapFromScan0");
	}
	int side = (flags & 1) ? 16 : 32;
	HANDLE bmp = NULL;
	if (create) create(side, side, 0, 0x26200A /* PixelFormat32bppARGB */, NULL, &bmp);
	info->hIcon = bmp;
	return bmp ? (HANDLE)1 : NULL;
}
/* DestroyIcon: the icon handle is the GDI+ bitmap SHGetFileInfo made */
int DestroyIcon(HANDLE icon)
{
	int (*dispose)(HANDLE) = (int (*)(HANDLE))dlsym(dlopen("libgdiplus.so.0", RTLD_LAZY), "GdipDisposeImage");
	return dispose && dispose(icon) == 0;
}
