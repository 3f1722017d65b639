/*
 * Stand-in for Windows' user32.dll on Linux/X11: libuser32.so, which Mono loads for
 * [DllImport("user32.dll")] when it lies beside the exe. Only the functions the program calls:
 *   FindWindow / FindWindowEx  search the X server's windows by caption (_NET_WM_NAME, else WM_NAME,
 *                              UTF-8) and optionally class (WM_CLASS); return the X window id,
 *                              0 when none or no display.
 *   SetForegroundWindow        raises the window and asks the window manager to activate it
 *                              (_NET_ACTIVE_WINDOW).
 *   GetSystemMenu / EnableMenuItem  have no X11 counterpart: return 0 and do nothing.
 * Build: gcc -shared -fPIC -o libuser32.so user32.c -lX11
 */
#include <string.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>

static int ignore_error(Display *d, XErrorEvent *e)
{
	(void)d; (void)e;
	return 0;
}

/* Opens a display with X errors ignored (a vanished window must not end the process);
   the previous handler is given back by close_display. */
static Display *open_display(XErrorHandler *old)
{
	Display *d = XOpenDisplay(NULL);
	if (d != NULL)
		*old = XSetErrorHandler(ignore_error);
	return d;
}

static void close_display(Display *d, XErrorHandler old)
{
	XSync(d, False);
	XSetErrorHandler(old);
	XCloseDisplay(d);
}

static int caption_is(Display *d, Window w, const char *name)
{
	Atom net_wm_name = XInternAtom(d, "_NET_WM_NAME", False);
	Atom utf8 = XInternAtom(d, "UTF8_STRING", False);
	Atom type;
	int format, same = 0;
	unsigned long n, after;
	unsigned char *value = NULL;

	if (XGetWindowProperty(d, w, net_wm_name, 0, 4096, False, utf8, &type, &format, &n, &after, &value) == Success
		&& value != NULL && type == utf8)
	{
		same = (strlen(name) == n && memcmp(value, name, n) == 0);
		XFree(value);
		return same;
	}
	if (value != NULL)
		XFree(value);
	value = NULL;
	if (XGetWindowProperty(d, w, XA_WM_NAME, 0, 4096, False, AnyPropertyType, &type, &format, &n, &after, &value) == Success
		&& value != NULL && format == 8)
		same = (strlen(name) == n && memcmp(value, name, n) == 0);
	if (value != NULL)
		XFree(value);
	return same;
}

static int class_is(Display *d, Window w, const char *cls)
{
	XClassHint hint;
	int same = 0;

	if (!XGetClassHint(d, w, &hint))
		return 0;
	same = (hint.res_class != NULL && strcmp(hint.res_class, cls) == 0)
		|| (hint.res_name != NULL && strcmp(hint.res_name, cls) == 0);
	if (hint.res_name != NULL)
		XFree(hint.res_name);
	if (hint.res_class != NULL)
		XFree(hint.res_class);
	return same;
}

static int matches(Display *d, Window w, const char *cls, const char *name)
{
	return (name == NULL || caption_is(d, w, name)) && (cls == NULL || class_is(d, w, cls));
}

/* Depth-first over the children of parent (after `after`, when given), topmost first. With deep set
   it descends, so a client window inside a window manager's frame is found too. */
static Window search(Display *d, Window parent, Window after, const char *cls, const char *name, int deep)
{
	Window root, up, *kids = NULL, found = 0;
	unsigned int n, i;
	int skipping = (after != 0);

	if (!XQueryTree(d, parent, &root, &up, &kids, &n))
		return 0;
	for (i = n; i-- > 0 && found == 0;)
	{
		if (skipping)
		{
			if (kids[i] == after)
				skipping = 0;
			continue;
		}
		if (matches(d, kids[i], cls, name))
			found = kids[i];
		else if (deep)
			found = search(d, kids[i], 0, cls, name, deep);
	}
	if (kids != NULL)
		XFree(kids);
	return found;
}

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
	XErrorHandler old;
	Display *d = open_display(&old);
	Window w;

	if (d == NULL)
		return 0;
	w = search(d, DefaultRootWindow(d), 0, lpClassName, lpWindowName, 1);
	close_display(d, old);
	return (int)w;
}

int FindWindowEx(int hWndParent, int hWndChildAfter, const char *lpszClass, const char *lpszWindow)
{
	XErrorHandler old;
	Display *d = open_display(&old);
	Window w;

	if (d == NULL)
		return 0;
	w = search(d, hWndParent != 0 ? (Window)(unsigned int)hWndParent : DefaultRootWindow(d),
		(Window)(unsigned int)hWndChildAfter, lpszClass, lpszWindow, 0);
	close_display(d, old);
	return (int)w;
}

int SetForegroundWindow(int hWnd)
{
	XErrorHandler old;
	Display *d;
	XEvent e;
	Window w = (Window)(unsigned int)hWnd;

	if (hWnd == 0 || (d = open_display(&old)) == NULL)
		return 0;
	XMapRaised(d, w);
	memset(&e, 0, sizeof e);
	e.xclient.type = ClientMessage;
	e.xclient.window = w;
	e.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
	e.xclient.format = 32;
	e.xclient.data.l[0] = 2;	/* source: pager, so the window manager obeys */
	e.xclient.data.l[1] = CurrentTime;
	XSendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
	close_display(d, old);
	return 1;
}

intptr_t GetSystemMenu(intptr_t hWnd, int bRevert)
{
	(void)hWnd; (void)bRevert;
	return 0;
}

int EnableMenuItem(intptr_t hMenu, unsigned int uIDEnableItem, unsigned int uEnable)
{
	(void)hMenu; (void)uIDEnableItem; (void)uEnable;
	return 0;
}
