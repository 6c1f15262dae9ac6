/* Stand-in for the Windows API functions that the program calls, mapped here from KERNEL32,
   USER32, SHELL32 and MSVCR80 by the dllmap entries in src/App.config: the INI functions on
   iniparser, the window functions on X11 and the rest on libc. Only what the program calls. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/wait.h>
#include <iniparser.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static char *key(char *buf, const char *section, const char *name)
{
	snprintf(buf, 1024, "%s:%s", section, name);
	return buf;
}

/* A missing file reads as an empty one. */
static dictionary *load(const char *file)
{
	return access(file, F_OK) ? dictionary_new(0) : iniparser_load(file);
}

unsigned GetPrivateProfileStringA(const char *section, const char *name, const char *def, char *out, unsigned size, const char *file)
{
	char k[1024];
	dictionary *d;
	const char *value;
	if (size == 0)
		return 0;
	d = load(file);
	value = d ? iniparser_getstring(d, key(k, section, name), def) : def;
	snprintf(out, size, "%s", value ? value : "");
	if (d)
		iniparser_freedict(d);
	return strlen(out);
}

unsigned GetPrivateProfileIntA(const char *section, const char *name, int def, const char *file)
{
	char value[64], *end;
	long n;
	GetPrivateProfileStringA(section, name, "", value, sizeof value, file);
	n = strtol(value, &end, 10);
	return end == value ? (unsigned)def : (unsigned)n;
}

int WritePrivateProfileStringA(const char *section, const char *name, const char *value, const char *file)
{
	char k[1024];
	dictionary *d;
	FILE *f;
	/* All null: flush the cache, and nothing is cached here. */
	if (!section && !name && !value)
		return 1;
	d = load(file);
	if (!d)
		return 0;
	iniparser_set(d, section, NULL);
	if (value)
		iniparser_set(d, key(k, section, name), value);
	else
		iniparser_unset(d, key(k, section, name));
	f = fopen(file, "w");
	if (f)
	{
		iniparser_dump_ini(d, f);
		fclose(f);
	}
	iniparser_freedict(d);
	return f != NULL;
}

int _stricmp(const char *s1, const char *s2)
{
	return strcasecmp(s1, s2);
}

unsigned GetWindowsDirectoryA(char *buf, unsigned size)
{
	const char *dir = getenv("WINDIR");
	if (!dir)
		return 0;
	snprintf(buf, size, "%s", dir);
	return strlen(dir);
}

/* Runs the file, backslashes read as slashes, without waiting: the child that is waited for
   leaves its own child running. Returns more than 32 on success, as Windows does. */
void *ShellExecuteA(void *hwnd, const char *verb, const char *file, const char *params, const char *dir, int show)
{
	char path[4096], *p;
	pid_t child;
	snprintf(path, sizeof path, "%s", file);
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	if (access(path, X_OK))
		return (void *)2;
	child = fork();
	if (child == 0)
	{
		if (fork() == 0)
		{
			execl(path, path, params && *params ? params : NULL, (char *)NULL);
			_exit(127);
		}
		_exit(0);
	}
	if (child < 0)
		return (void *)0;
	waitpid(child, NULL, 0);
	return (void *)33;
}

static Display *display(void)
{
	static Display *d;
	if (!d)
		d = XOpenDisplay(NULL);
	return d;
}

static int titled(Display *d, Window w, const char *title)
{
	char *name;
	int same;
	if (!title)
		return 1;
	if (!XFetchName(d, w, &name))
		return 0;
	same = !strcmp(name, title);
	XFree(name);
	return same;
}

/* The first window in the tree under w whose WM_CLASS name or class is cls. */
static Window find(Display *d, Window w, const char *cls, const char *title)
{
	XClassHint hint;
	Window root, parent, *children, found = 0;
	unsigned i, n;
	if (XGetClassHint(d, w, &hint))
	{
		int match = !strcmp(hint.res_name, cls) || !strcmp(hint.res_class, cls);
		XFree(hint.res_name);
		XFree(hint.res_class);
		if (match && titled(d, w, title))
			return w;
	}
	if (XQueryTree(d, w, &root, &parent, &children, &n))
	{
		for (i = 0; i < n && !found; i++)
			found = find(d, children[i], cls, title);
		if (children)
			XFree(children);
	}
	return found;
}

void *FindWindowA(const char *cls, const char *title)
{
	Display *d = display();
	return d ? (void *)find(d, DefaultRootWindow(d), cls, title) : NULL;
}

/* The X atom of the name: the same number for the same name in every process. */
unsigned RegisterWindowMessageA(const char *name)
{
	Display *d = display();
	return d ? XInternAtom(d, name, False) : 0;
}

/* Sends the window a ClientMessage of type msg carrying wparam and lparam. */
int SendMessageTimeoutA(void *w, unsigned msg, unsigned wparam, int lparam, unsigned flags, unsigned timeout, unsigned *result)
{
	Display *d = display();
	XEvent e;
	int sent;
	if (!d)
		return 0;
	memset(&e, 0, sizeof e);
	e.xclient.type = ClientMessage;
	e.xclient.window = (Window)w;
	e.xclient.message_type = msg;
	e.xclient.format = 32;
	e.xclient.data.l[0] = wparam;
	e.xclient.data.l[1] = lparam;
	sent = XSendEvent(d, (Window)w, False, NoEventMask, &e);
	XSync(d, False);
	if (result)
		*result = 0;
	return sent;
}

int SendMessageA(void *w, unsigned msg, unsigned wparam, int lparam)
{
	SendMessageTimeoutA(w, msg, wparam, lparam, 0, 0, NULL);
	return 0;
}

int MoveWindow(void *w, int x, int y, int width, int height, int repaint)
{
	Display *d = display();
	if (!d || width <= 0 || height <= 0)
		return 0;
	XMoveResizeWindow(d, (Window)w, x, y, width, height);
	XSync(d, False);
	return 1;
}

/* Letter and digit keys only: their virtual-key codes are their upper-case characters, and
   the X keysyms of the lower-case ones. */
short GetAsyncKeyState(int vKey)
{
	Display *d = display();
	char keys[32];
	KeyCode code;
	if (!d)
		return 0;
	code = XKeysymToKeycode(d, tolower(vKey));
	XQueryKeymap(d, keys);
	return code && (keys[code / 8] & (1 << (code % 8))) ? (short)0x8000 : 0;
}
