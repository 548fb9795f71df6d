using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;
using static StickyWindows.Win32Api;

// Settings.Current, WindowManager's timers and the stand-in desktop are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StickyWindows.Tests;

// The in-memory desktop of stubs/user32, set up through its test-only calls.
static class Desktop
{
    /// <summary>
    /// This is a property and not a field, so it reads the variable only after the module
    /// initializer has set it.
    /// </summary>
    public static string DataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StickyWindows");
    public static string LayoutPath => Path.Combine(DataDir, "layout.json");

    // Runs before Settings or WindowManager is touched, so nothing is written into a real profile.
    [ModuleInitializer]
    internal static void UseTemporaryProfile()
    {
        // On non-Windows .NET, ApplicationData resolves from XDG_CONFIG_HOME, so DataDir lands in
        // a fresh temp directory.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("StickyWindows.Tests").FullName);
        Directory.CreateDirectory(DataDir);
    }

    /// <summary>
    /// These entry points exist only in the stub library.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "sw_clear")]
    static extern void Clear();

    [DllImport("user32.dll", EntryPoint = "sw_add_monitor")]
    public static extern void AddMonitor(int left, int top, int right, int bottom);

    [DllImport("user32.dll", EntryPoint = "sw_add_window", CharSet = CharSet.Unicode)]
    static extern nint AddWindow(uint pid, string className, string title, bool visible, int exStyle,
        int showCmd, int left, int top, int right, int bottom);

    // One 1920x1080 monitor, no windows, no saved layout, automation running.
    public static void Reset()
    {
        // Stop first, so a timer left pending by an earlier test cannot act on the cleared
        // desktop.
        WindowManager.Stop();
        Clear();
        AddMonitor(0, 0, 1920, 1080);
        // File.Delete does not throw when the file is absent.
        File.Delete(LayoutPath);
        Settings.Current.Paused = false;
    }

    // A window of this test process, so that WindowManager finds its process name.
    public static nint Window(int left, int top, int right, int bottom, string className = "Notepad", string title = "notes.txt",
        bool visible = true, int exStyle = 0, int showCmd = SW_SHOWNORMAL) =>
        AddWindow((uint)Environment.ProcessId, className, title, visible, exStyle, showCmd, left, top, right, bottom);

    public static WINDOWPLACEMENT Placement(nint hWnd)
    {
        var placement = new WINDOWPLACEMENT();
        GetWindowPlacement(hWnd, ref placement);
        return placement;
    }

    public static (int, int, int, int) Rect(nint hWnd)
    {
        var r = Placement(hWnd).rcNormalPosition;
        return (r.Left, r.Top, r.Right, r.Bottom);
    }

    public static void Move(nint hWnd, int left, int top)
    {
        var placement = Placement(hWnd);
        // Size is fixed at 400x300: Move(h, 2000, 50) gives (2000, 50, 2400, 350).
        placement.rcNormalPosition = new RECT { Left = left, Top = top, Right = left + 400, Bottom = top + 300 };
        SetWindowPlacement(hWnd, ref placement);
    }

    public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(50);
        return condition();
    }
}
