/*
 * Declares the user32 functions, constants and structs used to list top-level windows, read their
 * style, class, title and owning process, get and set their placement, enumerate monitors and
 * register global hotkeys.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace StickyWindows;

static class Win32Api
{
    /// <summary>
    /// Passed as nIndex to GetWindowLong to read the extended style, whose bits are tested against
    /// the two WS_EX flags below.
    /// </summary>
    public const int GWL_EXSTYLE = -20;
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    public const int WS_EX_APPWINDOW = 0x00040000;
    /// <summary>
    /// Values for WINDOWPLACEMENT.showCmd: 1 shows the window restored, 3 maximised.
    /// </summary>
    public const int SW_SHOWNORMAL = 1;
    public const int SW_SHOWMAXIMIZED = 3;

    /// <summary>
    /// Modifier bits are OR'd into fsModifiers, so Ctrl+Alt is 0x0003; they are int here because
    /// RegisterHotKey takes int.
    /// </summary>
    public const int MOD_ALT = 0x0001;
    public const int MOD_CONTROL = 0x0002;
    public const int MOD_SHIFT = 0x0004;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        /// <summary>
        /// Width is Right - Left, so (100, 100, 900, 700) is an 800x600 window.
        /// </summary>
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X, Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT ptMinPosition;
        public POINT ptMaxPosition;
        /// <summary>
        /// The restored-state rectangle, which keeps its value while the window is minimised or
        /// maximised.
        /// </summary>
        public RECT rcNormalPosition;
    }

    /// <summary>
    /// Callbacks return true to keep enumerating; the delegate has to stay referenced until the
    /// call returns.
    /// </summary>
    public delegate bool EnumWindowsProc(nint hWnd, nint lParam);
    public delegate bool MonitorEnumProc(nint hMonitor, nint hdcMonitor, ref RECT lprcMonitor, nint dwData);

    [DllImport("user32.dll")]
    public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    public static extern int GetWindowLong(nint hWnd, int nIndex);

    /// <summary>
    /// Returns the thread id and writes the owning process id to lpdwProcessId.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
    public static extern int GetClassName(nint hWnd, StringBuilder lpClassName, int nMaxCount);

    /// <summary>
    /// The length excludes the terminator, so the buffer passed to GetWindowText needs length + 1
    /// characters.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW", CharSet = CharSet.Unicode)]
    public static extern int GetWindowTextLength(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
    public static extern int GetWindowText(nint hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll")]
    public static extern bool GetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    public static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, MonitorEnumProc lpfnEnum, nint dwData);

    /// <summary>
    /// The hotkey id is later used with UnregisterHotKey together with the same hWnd; registration
    /// fails while another registration holds the same key combination.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool RegisterHotKey(nint hWnd, int id, int fsModifiers, int vk);

    [DllImport("user32.dll")]
    public static extern bool UnregisterHotKey(nint hWnd, int id);
}
