/*
 * STAND-IN for user32.dll (the Windows window manager), which doesn't exist here.
 *
 * Only the window calls that the add-in makes: looking up another program's top-level windows
 * (Outlook's compose windows, the resource program's dialog) and raising one. Windows here are
 * Mono's own, not user32 windows, so no lookup finds one and there is none to raise.
 * Mono finds this library for DllImport("user32.dll") as libuser32.so beside the assembly.
 */
#include <stddef.h>

void *FindWindow(const char *className, const char *windowName)
{
	return NULL;
}

void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
	return NULL;
}

int GetWindowText(void *window, char *text, int maxCount)
{
	if (text && maxCount > 0)
		text[0] = 0;
	return 0;
}

int SetWindowPos(void *window, void *insertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
	return 0;
}
