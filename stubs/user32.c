/* Stand-in for the few Windows window functions that MaximizeEditor and its callers use: windows
   are plain records with a parent, a control id and a style, and SendMessageA keeps and prints the
   message that a window gets. Null handles are answered with null or 0, as Windows does. */
#include <stdio.h>
#include <stdlib.h>

#define WS_VISIBLE 0x10000000L

typedef struct Window
{
	struct Window *parent;
	long id;
	long style;
	long message;
	struct Window *next;
} Window;

static Window *windows;

Window *CreateWindowExA(unsigned ex, const char *cls, const char *name, unsigned style, int x, int y, int w, int h, Window *parent, void *menu, void *instance, void *param)
{
	Window *win = calloc(1, sizeof(Window));
	win->parent = parent;
	/* A child window's menu handle is its control id. */
	win->id = (long)menu;
	win->style = style;
	win->next = windows;
	windows = win;
	return win;
}

Window *GetParent(Window *win)
{
	return win ? win->parent : NULL;
}

Window *GetDlgItem(Window *parent, int id)
{
	Window *win = windows;
	while (win && !(parent && win->parent == parent && win->id == id))
	{
		win = win->next;
	}
	return win;
}

int ShowWindow(Window *win, int cmd)
{
	if (!win)
	{
		return 0;
	}
	int was = (win->style & WS_VISIBLE) != 0;
	win->style = cmd ? win->style | WS_VISIBLE : win->style & ~WS_VISIBLE;
	return was;
}

long GetWindowLongPtrA(Window *win, int index)
{
	return win && index == -16 ? win->style : 0;
}

long SendMessageA(Window *win, unsigned msg, unsigned long wparam, long lparam)
{
	if (win)
	{
		win->message = msg;
		printf("window %ld got message %u\n", win->id, msg);
		fflush(stdout);
	}
	return 0;
}
