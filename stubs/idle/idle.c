/*
 * Stands in for GetLastInputInfo (user32) and GetTickCount (kernel32), which the presence item's
 * IdleInputTracker calls and which do not exist here. PresenceItem.dll.config maps both libraries
 * to this one. Ticks come from the monotonic clock; the time of the last input is taken from the X
 * screen-saver extension on $DISPLAY (no display: the user counts as active).
 */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct
{
	uint32_t size;
	uint32_t ticks;
} LASTINPUTINFO;

/* Milliseconds of the monotonic clock; wraps like the original, at 2^32. */
uint32_t GetTickCount(void)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (uint32_t)((uint64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

/* Milliseconds since the last keyboard or mouse input on the X display, or 0. */
static uint32_t IdleMilliseconds(void)
{
	static Display *display;
	static XScreenSaverInfo *info;
	int eventBase, errorBase;

	if(display == NULL)
	{
		display = XOpenDisplay(NULL);
		if(display == NULL)
			return 0;
		if(!XScreenSaverQueryExtension(display, &eventBase, &errorBase))
		{
			XCloseDisplay(display);
			display = NULL;
			return 0;
		}
		info = XScreenSaverAllocInfo();
	}
	if(!XScreenSaverQueryInfo(display, DefaultRootWindow(display), info))
		return 0;
	return (uint32_t)info->idle;
}

/* Fills in the tick count of the last input; always succeeds. */
int GetLastInputInfo(LASTINPUTINFO *lii)
{
	lii->ticks = GetTickCount() - IdleMilliseconds();
	return 1;
}
