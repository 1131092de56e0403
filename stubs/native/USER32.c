/*
 * Stand-in for Windows' USER32.DLL: only FindWindow and GetWindowRect, over the X11 windows of
 * $DISPLAY. A window of Mono's Windows Forms is an X11 window titled (WM_NAME) with the form's
 * Text. Setting: DISPLAY; with no display, no window is found.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef struct { int32_t left, top, right, bottom; } rect;

static Display *display;

static int ignore_error(Display *d, XErrorEvent *e)
{
    return 0;
}

static int matches(Window w, const char *class_name, const char *window_name)
{
    XClassHint hint = { NULL, NULL };
    char *name = NULL;
    int found = class_name || window_name;
    if (window_name) {
        XFetchName(display, w, &name);
        found = found && name && strcmp(name, window_name) == 0;
        if (name)
            XFree(name);
    }
    if (class_name) {
        XGetClassHint(display, w, &hint);
        found = found && ((hint.res_class && strcmp(hint.res_class, class_name) == 0) ||
                          (hint.res_name && strcmp(hint.res_name, class_name) == 0));
        if (hint.res_class)
            XFree(hint.res_class);
        if (hint.res_name)
            XFree(hint.res_name);
    }
    return found;
}

/* Looks through the tree below w, so that a window manager's frames are looked into too. */
static Window search(Window w, const char *class_name, const char *window_name)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    if (!XQueryTree(display, w, &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++)
        found = matches(children[i], class_name, window_name) ? children[i]
                                                               : search(children[i], class_name, window_name);
    if (children)
        XFree(children);
    return found;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    Window found;
    int (*previous)(Display *, XErrorEvent *);
    if (!display && !(display = XOpenDisplay(NULL)))
        return NULL;
    /* A window may go away while it is looked at. */
    previous = XSetErrorHandler(ignore_error);
    found = search(DefaultRootWindow(display), class_name, window_name);
    XSync(display, False);
    XSetErrorHandler(previous);
    return (void *)(uintptr_t)found;
}

int GetWindowRect(void *hwnd, rect *r)
{
    XWindowAttributes attributes;
    Window child;
    int x, y, ok;
    int (*previous)(Display *, XErrorEvent *);
    if (!hwnd || (!display && !(display = XOpenDisplay(NULL))))
        return 0;
    previous = XSetErrorHandler(ignore_error);
    ok = XGetWindowAttributes(display, (Window)(uintptr_t)hwnd, &attributes) &&
         XTranslateCoordinates(display, (Window)(uintptr_t)hwnd, attributes.root, 0, 0, &x, &y, &child);
    XSync(display, False);
    XSetErrorHandler(previous);
    if (!ok)
        return 0;
    r->left = x;
    r->top = y;
    r->right = x + attributes.width;
    r->bottom = y + attributes.height;
    return 1;
}
