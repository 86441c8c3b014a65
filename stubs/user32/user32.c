/*
 * stubs/user32/user32.c: a stand-in for the few parts of Windows' user32.dll that the band and
 * its stand-ins P/Invoke, built into libuser32.so, which Mono loads for DllImport("user32.dll").
 * It works over the X display that Mono's Windows Forms draws on, so that, as with user32, it
 * works between processes:
 * - RegisterWindowMessage: 0xC000 + the X atom of the name; the X server's atom table plays
 *   Windows' global one.
 * - FindWindow: the window whose name is the title (the class is ignored). Mono names the outer
 *   X window, and its first child is the HWND, so the child is returned.
 * - PostMessage: a ClientMessage of type _SWF_PostMessageAtom, which Mono's X11 driver hands to
 *   the window's WndProc. Values cross as 32 bits.
 * - SendMessage(WM_COPYDATA): the COPYDATASTRUCT and its bytes are copied into a shared file
 *   mapping that every process loading this library maps at one fixed address below 2^31, then
 *   the message is posted with lParam pointing at the copy.
 * - Menus, within one process: CreatePopupMenu, InsertMenu (by position), GetMenuItemCount,
 *   GetMenuItemID, GetMenuString, DestroyMenu.
 */
#include <X11/Xlib.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define WM_COPYDATA 0x4A
#define MF_BYPOSITION 0x400
#define MF_SEPARATOR 0x800
#define SHARED_ADDR ((char *)0x70000000)
#define SHARED_SIZE 0x10000
#define SHARED_PATH "/tmp/libuser32-copydata"

static Display *dpy;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int (*previous_handler)(Display *, XErrorEvent *);
static char *shared;

/* A window that went away during a search is no error of the caller's: ours are ignored. */
static int on_error(Display *d, XErrorEvent *e)
{
    return d == dpy || !previous_handler ? 0 : previous_handler(d, e);
}

static Display *display(void)
{
    if (!dpy && (dpy = XOpenDisplay(NULL)))
        previous_handler = XSetErrorHandler(on_error);
    return dpy;
}

__attribute__((constructor)) static void map_shared(void)
{
    int fd = open(SHARED_PATH, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
        return;
    if (ftruncate(fd, SHARED_SIZE) == 0) {
        void *p = mmap(SHARED_ADDR, SHARED_SIZE, PROT_READ | PROT_WRITE,
                       MAP_SHARED | MAP_FIXED_NOREPLACE, fd, 0);
        shared = p == SHARED_ADDR ? p : NULL;
    }
    close(fd);
}

intptr_t RegisterWindowMessage(const char *name)
{
    pthread_mutex_lock(&lock);
    intptr_t id = display() ? 0xC000 + (intptr_t)XInternAtom(dpy, name, False) : 0;
    pthread_mutex_unlock(&lock);
    return id;
}

static Window find(Window w, const char *title)
{
    Window root, parent, *kids = NULL, found = 0;
    unsigned n = 0;
    if (!XQueryTree(dpy, w, &root, &parent, &kids, &n))
        return 0;
    /* From the top of the stacking order down, as Windows searches by Z order. */
    for (unsigned i = n; i-- > 0 && !found;) {
        char *name = NULL;
        if (XFetchName(dpy, kids[i], &name) && name) {
            if (strcmp(name, title) == 0) {
                Window r, p, *inner = NULL;
                unsigned m = 0;
                found = XQueryTree(dpy, kids[i], &r, &p, &inner, &m) && m ? inner[0] : kids[i];
                if (inner)
                    XFree(inner);
            }
            XFree(name);
        }
        if (!found)
            found = find(kids[i], title);
    }
    if (kids)
        XFree(kids);
    return found;
}

intptr_t FindWindow(const char *class_name, const char *title)
{
    (void)class_name;
    pthread_mutex_lock(&lock);
    intptr_t hwnd = display() && title ? (intptr_t)find(DefaultRootWindow(dpy), title) : 0;
    pthread_mutex_unlock(&lock);
    return hwnd;
}

intptr_t PostMessage(intptr_t hwnd, intptr_t msg, int wParam, int lParam)
{
    pthread_mutex_lock(&lock);
    int ok = 0;
    if (display()) {
        XEvent e;
        memset(&e, 0, sizeof e);
        e.xclient.type = ClientMessage;
        e.xclient.window = (Window)hwnd;
        e.xclient.message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
        e.xclient.format = 32;
        e.xclient.data.l[0] = (long)hwnd;
        e.xclient.data.l[1] = (long)msg;
        e.xclient.data.l[2] = wParam;
        e.xclient.data.l[3] = lParam;
        ok = XSendEvent(dpy, (Window)hwnd, False, NoEventMask, &e) != 0;
        XSync(dpy, False);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

typedef struct {
    uintptr_t dwData;
    uint32_t cbData;
    void *lpData;
} COPYDATASTRUCT;

/* The mapping starts with the offset of the next free slot; slots wrap round when it is full. */
intptr_t SendMessage(intptr_t hwnd, uint32_t msg, intptr_t wParam, const COPYDATASTRUCT *data)
{
    if (msg != WM_COPYDATA || !shared || !data)
        return 0;
    size_t header = 16, size = (sizeof *data + data->cbData + 15) & ~(size_t)15;
    if (header + size > SHARED_SIZE)
        return 0;
    uint32_t *next = (uint32_t *)shared;
    if (*next < header || *next + size > SHARED_SIZE)
        *next = header;
    COPYDATASTRUCT *copy = (COPYDATASTRUCT *)(shared + *next);
    *next += size;
    copy->dwData = data->dwData;
    copy->cbData = data->cbData;
    copy->lpData = (char *)copy + sizeof *copy;
    memcpy(copy->lpData, data->lpData, data->cbData);
    return PostMessage(hwnd, msg, (int)wParam, (int)(intptr_t)copy);
}

typedef struct {
    uint32_t id;
    int separator;
    char *text;
} MenuItem;

typedef struct {
    int count;
    MenuItem *items;
} Menu;

intptr_t CreatePopupMenu(void)
{
    return (intptr_t)calloc(1, sizeof(Menu));
}

int InsertMenu(intptr_t hMenu, uint32_t position, uint32_t flags, uintptr_t id, const char *text)
{
    Menu *menu = (Menu *)hMenu;
    if (!menu || !(flags & MF_BYPOSITION))
        return 0;
    MenuItem *items = realloc(menu->items, (menu->count + 1) * sizeof *items);
    if (!items)
        return 0;
    menu->items = items;
    if (position > (uint32_t)menu->count)
        position = menu->count;
    memmove(items + position + 1, items + position, (menu->count - position) * sizeof *items);
    items[position].id = (uint32_t)id;
    items[position].separator = (flags & MF_SEPARATOR) != 0;
    items[position].text = strdup(items[position].separator || !text ? "" : text);
    menu->count++;
    return 1;
}

int GetMenuItemCount(intptr_t hMenu)
{
    return hMenu ? ((Menu *)hMenu)->count : -1;
}

uint32_t GetMenuItemID(intptr_t hMenu, int position)
{
    Menu *menu = (Menu *)hMenu;
    if (!menu || position < 0 || position >= menu->count || menu->items[position].separator)
        return (uint32_t)-1;
    return menu->items[position].id;
}

int GetMenuString(intptr_t hMenu, uint32_t item, char *buffer, int size, uint32_t flags)
{
    Menu *menu = (Menu *)hMenu;
    int i = -1;
    if (!menu)
        return 0;
    if (flags & MF_BYPOSITION)
        i = item < (uint32_t)menu->count ? (int)item : -1;
    else
        for (int k = 0; k < menu->count && i < 0; k++)
            if (!menu->items[k].separator && menu->items[k].id == item)
                i = k;
    if (i < 0)
        return 0;
    int length = (int)strlen(menu->items[i].text);
    if (buffer && size > 0) {
        length = length < size - 1 ? length : size - 1;
        memcpy(buffer, menu->items[i].text, length);
        buffer[length] = 0;
    }
    return length;
}

int DestroyMenu(intptr_t hMenu)
{
    Menu *menu = (Menu *)hMenu;
    if (!menu)
        return 0;
    for (int i = 0; i < menu->count; i++)
        free(menu->items[i].text);
    free(menu->items);
    free(menu);
    return 1;
}
