/*
 * STAND-IN for Windows' user32.dll and kernel32.dll under Mono on Linux. The dllmap entries in
 * QuickSleep's App.config send the program's DllImports here. It exports only the functions that
 * QuickSleep calls, done on X11 (the display in DISPLAY) and Linux:
 *  - windows are X top-level windows, their handles the X window ids, their processes the X
 *    server's clients (the thread id given back is the window id, which no caller uses);
 *  - the last input time comes from the X screen saver extension, on the millisecond clock that
 *    Mono's Environment.TickCount uses;
 *  - SC_MONITORPOWER switches the X screen saver on (monitor off) and off (monitor on);
 *  - the raw input devices are the X input devices, named as Windows names HID devices.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/extensions/scrnsaver.h>
#include <X11/extensions/XInput2.h>
#include <X11/extensions/XRes.h>
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define GWL_EXSTYLE -20
#define WS_EX_TOOLWINDOW 0x80
#define GW_OWNER 4
#define WM_SYSCOMMAND 0x0112
#define SC_MONITORPOWER 0xF170
#define MONITOR_ON -1
#define RIDI_DEVICENAME 0x20000007
#define RIM_TYPEMOUSE 0
#define RIM_TYPEKEYBOARD 1
#define RIM_TYPEHID 2

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;
typedef struct { void *hDevice; uint32_t dwType; } RAWINPUTDEVICELIST;
typedef int (*WNDENUMPROC)(int hwnd, int lparam);

static Display *display;
static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;

/* A window that closes while it is read gives BadWindow; that must not end the program. */
static int ignore_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

static Display *lock_display(void)
{
    pthread_mutex_lock(&display_lock);
    if (!display) {
        int major = 2, minor = 0;
        display = XOpenDisplay(NULL);
        if (!display) {
            errno = ENXIO;
            return NULL;
        }
        XSetErrorHandler(ignore_error);
        XIQueryVersion(display, &major, &minor);
    }
    return display;
}

static void unlock_display(void) { pthread_mutex_unlock(&display_lock); }

/* The top-level windows: the children of the root window, bottom to top. */
static Window *top_level_windows(Display *d, unsigned int *count)
{
    Window root, parent, *children = NULL;
    if (!XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, count))
        *count = 0;
    return children;
}

static int window_title(Display *d, Window w, char *text, int size)
{
    Atom utf8 = XInternAtom(d, "UTF8_STRING", False), type;
    int format;
    unsigned long items, after;
    unsigned char *name = NULL;
    char *plain = NULL;
    if (size <= 0) return 0;
    text[0] = 0;
    if (XGetWindowProperty(d, w, XInternAtom(d, "_NET_WM_NAME", False), 0, 1024, False, utf8,
                           &type, &format, &items, &after, &name) == Success && name) {
        snprintf(text, size, "%s", (char *)name);
        XFree(name);
    } else if (XFetchName(d, w, &plain) && plain) {
        snprintf(text, size, "%s", plain);
        XFree(plain);
    }
    return (int)strlen(text);
}

int GetLastInputInfo(LASTINPUTINFO *info)
{
    static uint64_t last_input;
    struct timespec now;
    uint64_t input;
    XScreenSaverInfo *saver;
    int event_base, error_base, ok = 0;
    Display *d = lock_display();
    if (d && XScreenSaverQueryExtension(d, &event_base, &error_base) && (saver = XScreenSaverAllocInfo())) {
        if (XScreenSaverQueryInfo(d, DefaultRootWindow(d), saver)) {
            clock_gettime(CLOCK_MONOTONIC_COARSE, &now);
            input = (uint64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000 - saver->idle;
            /* The server's idle time and this clock are read at different moments: only a
               move of more than that jitter is a new input. */
            if (input > last_input + 50) last_input = input;
            info->dwTime = (uint32_t)last_input;
            ok = 1;
        }
        XFree(saver);
    }
    unlock_display();
    return ok;
}

int GetForegroundWindow(void)
{
    Window focus = None, root, parent, *children;
    unsigned int count;
    int revert;
    Display *d = lock_display();
    if (d) {
        XGetInputFocus(d, &focus, &revert);
        /* Climb to the top-level window that holds the focus. */
        while (focus != None && focus != PointerRoot && XQueryTree(d, focus, &root, &parent, &children, &count)) {
            if (children) XFree(children);
            if (parent == root) break;
            focus = parent;
        }
    }
    unlock_display();
    return focus == PointerRoot ? 0 : (int)focus;
}

int GetWindowText(int hwnd, char *text, int size)
{
    int length = 0;
    Display *d = lock_display();
    if (d) length = window_title(d, (Window)hwnd, text, size);
    unlock_display();
    return length;
}

int EnumWindows(WNDENUMPROC callback, int lparam)
{
    unsigned int count = 0, i;
    Window *windows = NULL;
    Display *d = lock_display();
    if (d) windows = top_level_windows(d, &count);
    unlock_display();
    /* The callback calls back into this library, so the display is not held meanwhile. */
    for (i = 0; i < count && callback((int)windows[i], lparam); i++)
        ;
    if (windows) XFree(windows);
    return d != NULL;
}

/* The process that owns a window, as the X server knows its client (X-Resource extension). */
int GetWindowThreadProcessId(int hwnd, int *process_id)
{
    XResClientIdSpec spec = { (XID)hwnd, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *ids = NULL;
    long count = 0, i;
    Display *d = lock_display();
    *process_id = 0;
    if (d && XResQueryClientIds(d, 1, &spec, &count, &ids) == Success) {
        for (i = 0; i < count; i++)
            if (XResGetClientIdType(&ids[i]) == XRES_CLIENT_ID_PID) *process_id = XResGetClientPid(&ids[i]);
        XResClientIdsDestroy(count, ids);
    }
    unlock_display();
    return *process_id > 0 ? hwnd : 0;
}

int GetWindowLongA(int hwnd, int index)
{
    XWindowAttributes attributes;
    int style = 0;
    Display *d = lock_display();
    /* Menus and tips are override-redirect windows, as tool windows are on Windows. */
    if (d && index == GWL_EXSTYLE && XGetWindowAttributes(d, (Window)hwnd, &attributes) && attributes.override_redirect)
        style = WS_EX_TOOLWINDOW;
    unlock_display();
    return style;
}

int GetParent(int hwnd)
{
    Window root = None, parent = None, *children = NULL;
    unsigned int count;
    Display *d = lock_display();
    if (d && XQueryTree(d, (Window)hwnd, &root, &parent, &children, &count) && children) XFree(children);
    unlock_display();
    return parent == root ? 0 : (int)parent;
}

int GetWindow(int hwnd, int command)
{
    Window owner = None;
    Display *d = lock_display();
    if (d && command == GW_OWNER) XGetTransientForHint(d, (Window)hwnd, &owner);
    unlock_display();
    return (int)owner;
}

int IsWindowVisible(int hwnd)
{
    XWindowAttributes attributes;
    int visible = 0;
    Display *d = lock_display();
    if (d && XGetWindowAttributes(d, (Window)hwnd, &attributes)) visible = attributes.map_state == IsViewable;
    unlock_display();
    return visible;
}

int GetDesktopWindow(void)
{
    int root = 0;
    Display *d = lock_display();
    if (d) root = (int)DefaultRootWindow(d);
    unlock_display();
    return root;
}

int FindWindow(const char *class_name, const char *window_name)
{
    unsigned int count = 0, i;
    int found = 0;
    char title[1024];
    XClassHint hint = { NULL, NULL };
    Window *windows;
    Display *d = lock_display();
    if (d) {
        windows = top_level_windows(d, &count);
        for (i = 0; i < count && !found; i++) {
            int match = !window_name || (window_title(d, windows[i], title, sizeof title) && !strcmp(title, window_name));
            if (match && class_name) {
                match = XGetClassHint(d, windows[i], &hint) && hint.res_class && !strcmp(hint.res_class, class_name);
                if (hint.res_name) XFree(hint.res_name);
                if (hint.res_class) XFree(hint.res_class);
                hint.res_name = hint.res_class = NULL;
            }
            if (match) found = (int)windows[i];
        }
        if (windows) XFree(windows);
    }
    unlock_display();
    return found;
}

int SendMessage(int hwnd, int message, int wparam, int lparam)
{
    Display *d;
    (void)hwnd;
    if (message != WM_SYSCOMMAND || wparam != SC_MONITORPOWER) return 0;
    d = lock_display();
    if (d) {
        XForceScreenSaver(d, lparam == MONITOR_ON ? ScreenSaverReset : ScreenSaverActive);
        XFlush(d);
    }
    unlock_display();
    return 0;
}

/* The X input devices that stand for real ones are the slave and floating devices. */
static int is_device(const XIDeviceInfo *device)
{
    return device->use == XISlavePointer || device->use == XISlaveKeyboard || device->use == XIFloatingSlave;
}

unsigned int GetRawInputDeviceList(RAWINPUTDEVICELIST *list, unsigned int *number, unsigned int size)
{
    int all = 0, count = 0, i;
    unsigned int result = (unsigned int)-1;
    XIDeviceInfo *devices = NULL;
    Display *d = lock_display();
    if (d && size == sizeof(RAWINPUTDEVICELIST)) {
        devices = XIQueryDevice(d, XIAllDevices, &all);
        for (i = 0; i < all; i++) count += is_device(&devices[i]);
        if (!list) {
            *number = (unsigned int)count;
            result = 0;
        } else if (*number < (unsigned int)count) {
            *number = (unsigned int)count;
            errno = ENOBUFS;
        } else {
            for (i = 0, count = 0; i < all; i++) {
                if (!is_device(&devices[i])) continue;
                list[count].hDevice = (void *)(intptr_t)devices[i].deviceid;
                list[count++].dwType = devices[i].use == XISlavePointer ? RIM_TYPEMOUSE
                                     : devices[i].use == XISlaveKeyboard ? RIM_TYPEKEYBOARD : RIM_TYPEHID;
            }
            result = (unsigned int)count;
        }
    }
    if (devices) XIFreeDeviceInfo(devices);
    unlock_display();
    return result;
}

/* The device's name as Windows gives it: \\?\HID#<device>#<instance>#{HID interface class}. */
unsigned int GetRawInputDeviceInfo(void *device, unsigned int command, void *data, unsigned int *size)
{
    char name[512] = "";
    int count = 0, i;
    unsigned int needed, result = (unsigned int)-1;
    XIDeviceInfo *devices = NULL;
    Display *d = lock_display();
    if (d && command == RIDI_DEVICENAME) {
        devices = XIQueryDevice(d, XIAllDevices, &count);
        for (i = 0; i < count; i++) {
            if (is_device(&devices[i]) && devices[i].deviceid == (int)(intptr_t)device) {
                char device_name[256], *c;
                snprintf(device_name, sizeof device_name, "%s", devices[i].name);
                for (c = device_name; *c; c++)
                    if (!isalnum((unsigned char)*c)) *c = '_';
                snprintf(name, sizeof name, "\\\\?\\HID#%s#%d#{4d1e55b2-f16f-11cf-88cb-001111000030}", device_name, devices[i].deviceid);
            }
        }
    }
    if (name[0]) {
        needed = (unsigned int)strlen(name) + 1;
        if (!data) {
            *size = needed;
            result = 0;
        } else if (*size < needed) {
            *size = needed;
            errno = ENOBUFS;
        } else {
            memcpy(data, name, needed);
            result = needed;
        }
    }
    if (devices) XIFreeDeviceInfo(devices);
    unlock_display();
    return result;
}

unsigned int GetLastError(void)
{
    return (unsigned int)errno;
}
