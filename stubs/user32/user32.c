/*
 * Stand-in for user32.dll's FindWindow on an X display. Mono loads it for "user32.dll" from the
 * program's folder (built there as libuser32.so). It finds a top-level window by its title on the
 * display named by DISPLAY; the class name is not matched, as no caller passes one.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static Window find_titled(Display *display, Window parent, const char *title, int depth)
{
    Window root, found = 0, *children = NULL;
    unsigned int count = 0;
    char *name = NULL;

    if (XFetchName(display, parent, &name) && name != NULL)
    {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return parent;
    }
    /* Window managers nest a client window inside a frame, so two levels are searched. */
    if (depth == 0 || !XQueryTree(display, parent, &root, &parent, &children, &count))
        return 0;
    for (unsigned int i = 0; i < count && !found; i++)
        found = find_titled(display, children[i], title, depth - 1);
    if (children != NULL)
        XFree(children);
    return found;
}

intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
    Display *display = XOpenDisplay(NULL);
    Window found = 0;

    (void)lpClassName;
    if (display == NULL || lpWindowName == NULL)
        return 0;
    found = find_titled(display, DefaultRootWindow(display), lpWindowName, 2);
    XCloseDisplay(display);
    return (intptr_t)found;
}
