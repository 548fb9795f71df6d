/* Stand-in for the parts of Windows' user32.dll that WindowManager calls through Win32Api.
 * It is not Windows: it holds an in-memory desktop (windows and monitor rectangles) that the
 * tests set up through the sw_* calls, so the window-layout logic can run on Linux.
 * Built by the test project into libuser32.dll.so, the name .NET loads for DllImport("user32.dll"). */
#include <stdint.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t length, flags, showCmd; POINT ptMinPosition, ptMaxPosition; RECT rcNormalPosition; } WINDOWPLACEMENT;

typedef struct {
    uint32_t pid;
    WCHAR cls[256];
    WCHAR title[256];
    int32_t visible, exStyle;
    WINDOWPLACEMENT placement;
} Window;

#define MAX_WINDOWS 64
#define MAX_MONITORS 8
#define GWL_EXSTYLE (-20)

static Window windows[MAX_WINDOWS];
static int windowCount;
static RECT monitors[MAX_MONITORS];
static int monitorCount;

/* A window handle is its index plus one, so 0 stays the null handle. */
static Window *find(intptr_t hWnd)
{
    return hWnd >= 1 && hWnd <= windowCount ? &windows[hWnd - 1] : 0;
}

static int wlen(const WCHAR *s)
{
    int n = 0;
    while (s[n]) n++;
    return n;
}

static void wcopy(WCHAR *dst, const WCHAR *src, int max)
{
    int n = 0;
    while (src[n] && n < max - 1) { dst[n] = src[n]; n++; }
    dst[n] = 0;
}

/* Setup calls, used only by the tests. */
void sw_clear(void)
{
    windowCount = 0;
    monitorCount = 0;
}

void sw_add_monitor(int32_t left, int32_t top, int32_t right, int32_t bottom)
{
    if (monitorCount < MAX_MONITORS)
        monitors[monitorCount++] = (RECT){ left, top, right, bottom };
}

intptr_t sw_add_window(uint32_t pid, const WCHAR *cls, const WCHAR *title, int32_t visible, int32_t exStyle,
                       int32_t showCmd, int32_t left, int32_t top, int32_t right, int32_t bottom)
{
    if (windowCount == MAX_WINDOWS) return 0;
    Window *w = &windows[windowCount++];
    memset(w, 0, sizeof *w);
    w->pid = pid;
    wcopy(w->cls, cls, 256);
    wcopy(w->title, title, 256);
    w->visible = visible;
    w->exStyle = exStyle;
    w->placement.length = sizeof(WINDOWPLACEMENT);
    w->placement.showCmd = showCmd;
    w->placement.rcNormalPosition = (RECT){ left, top, right, bottom };
    return windowCount;
}

/* The user32 exports. */
int32_t EnumWindows(int32_t (*proc)(intptr_t, intptr_t), intptr_t lParam)
{
    for (int i = 0; i < windowCount; i++)
        if (!proc(i + 1, lParam)) return 0;
    return 1;
}

int32_t IsWindowVisible(intptr_t hWnd)
{
    Window *w = find(hWnd);
    return w && w->visible;
}

int32_t GetWindowLongW(intptr_t hWnd, int32_t index)
{
    Window *w = find(hWnd);
    return w && index == GWL_EXSTYLE ? w->exStyle : 0;
}

uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *pid)
{
    Window *w = find(hWnd);
    if (pid) *pid = w ? w->pid : 0;
    return w ? 1 : 0;
}

int32_t GetClassNameW(intptr_t hWnd, WCHAR *buf, int32_t max)
{
    Window *w = find(hWnd);
    if (!w || max <= 0) return 0;
    wcopy(buf, w->cls, max);
    return wlen(buf);
}

int32_t GetWindowTextLengthW(intptr_t hWnd)
{
    Window *w = find(hWnd);
    return w ? wlen(w->title) : 0;
}

int32_t GetWindowTextW(intptr_t hWnd, WCHAR *buf, int32_t max)
{
    Window *w = find(hWnd);
    if (!w || max <= 0) return 0;
    wcopy(buf, w->title, max);
    return wlen(buf);
}

int32_t GetWindowPlacement(intptr_t hWnd, WINDOWPLACEMENT *wp)
{
    Window *w = find(hWnd);
    if (!w) return 0;
    *wp = w->placement;
    return 1;
}

int32_t SetWindowPlacement(intptr_t hWnd, const WINDOWPLACEMENT *wp)
{
    Window *w = find(hWnd);
    if (!w) return 0;
    w->placement = *wp;
    return 1;
}

int32_t EnumDisplayMonitors(intptr_t hdc, const RECT *clip, int32_t (*proc)(intptr_t, intptr_t, RECT *, intptr_t), intptr_t data)
{
    for (int i = 0; i < monitorCount; i++)
    {
        RECT r = monitors[i];
        if (!proc(i + 1, hdc, &r, data)) return 0;
    }
    return 1;
}
