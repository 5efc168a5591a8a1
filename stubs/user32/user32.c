/* Stand-in for Windows user32.dll (FindWindowA, ShowWindow, SetForegroundWindow) over the X server
   named by DISPLAY (Xvfb here): a window handle is the X window id. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <string.h>

static int ignore(Display *d, XErrorEvent *e)
{
    (void)d; (void)e;
    return 0;
}

static Display *display(void)
{
    static Display *d;
    if (!d) {
        XSetErrorHandler(ignore);
        d = XOpenDisplay(NULL);
    }
    return d;
}

static Window find(Display *d, Window w, const char *title)
{
    char *name = NULL;
    Window root, parent, *children = NULL, found = 0;
    unsigned int n, i;

    if (XFetchName(d, w, &name) && name) {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return w;
    }
    if (!XQueryTree(d, w, &root, &parent, &children, &n))
        return 0;
    for (i = 0; i < n && !found; i++)
        found = find(d, children[i], title);
    if (children)
        XFree(children);
    return found;
}

void *FindWindowA(const char *className, const char *windowName)
{
    Display *d = display();
    (void)className;
    if (!d || !windowName)
        return 0;
    return (void *)find(d, DefaultRootWindow(d), windowName);
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    Display *d = display();
    (void)nCmdShow;
    if (!d || !hWnd)
        return 0;
    XMapRaised(d, (Window)hWnd);
    XFlush(d);
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    Display *d = display();
    if (!d || !hWnd)
        return 0;
    XRaiseWindow(d, (Window)hWnd);
    XSetInputFocus(d, (Window)hWnd, RevertToParent, CurrentTime);
    XSync(d, False);
    return 1;
}
