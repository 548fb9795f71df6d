/*
 * Saves the placement of visible top-level application windows to layout.json and the monitor
 * rectangles to monitors.json, and puts windows back when displays come and go. A periodic timer
 * refreshes the snapshot, but only while the monitors match the saved ones, so a layout taken with
 * a display missing does not replace the good one. Display-change events feed a debounce timer
 * that waits for the saved number of monitors to return, up to a maximum wait, before restoring.
 * Restore pairs live windows with snapshots by process and class name.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using static StickyWindows.Win32Api;

namespace StickyWindows;

static class WindowManager
{
    static readonly string LayoutDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StickyWindows");
    static readonly string LayoutPath = Path.Combine(LayoutDir, "layout.json");
    static readonly string MonitorPath = Path.Combine(LayoutDir, "monitors.json");

    /// <summary>
    /// Guards _debounceTimer and _firstDisplayChangeTime, which both the OnDisplayChange caller and
    /// thread-pool timer callbacks touch.
    /// </summary>
    static readonly object _lock = new();
    static Timer? _debounceTimer;
    static DateTime _firstDisplayChangeTime;
    static Timer? _periodicSaveTimer;

    /// <summary>
    /// IncludeFields makes public fields round-trip as well as properties.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, IncludeFields = true };

    /// <summary>
    /// First tick after a fixed 30 s, then every SaveIntervalSec.
    /// </summary>
    public static void StartPeriodicSave()
    {
        var interval = TimeSpan.FromSeconds(Settings.Current.SaveIntervalSec);
        _periodicSaveTimer = new Timer(_ => PeriodicSaveCallback(), null,
            TimeSpan.FromSeconds(30), interval);
    }

    /// <summary>
    /// Disposes any running timer and waits one full interval before the first save, for example 60
    /// s with the default.
    /// </summary>
    public static void RestartPeriodicSave()
    {
        _periodicSaveTimer?.Dispose();
        var interval = TimeSpan.FromSeconds(Settings.Current.SaveIntervalSec);
        _periodicSaveTimer = new Timer(_ => PeriodicSaveCallback(), null, interval, interval);
    }

    /// <summary>
    /// Clearing _debounceTimer also ends the current burst, so the next OnDisplayChange records a
    /// new first-change time.
    /// </summary>
    public static void Stop()
    {
        _periodicSaveTimer?.Dispose();
        _periodicSaveTimer = null;
        lock (_lock)
        {
            _debounceTimer?.Dispose();
            _debounceTimer = null;
        }
    }

    private static void PeriodicSaveCallback()
    {
        if (Settings.Current.Paused) return;
        try
        {
            var savedConfig = LoadMonitorConfig();
            var currentConfig = GetCurrentMonitorConfig();

            // Saves when no monitors.json exists yet or the monitors equal the saved ones; with a
            // display off, the old snapshot stays for the next restore.
            if (savedConfig == null || MonitorConfigsMatch(savedConfig, currentConfig))
                SaveLayout();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Order does not matter: counts must agree and every saved rectangle must appear exactly among
    /// the current ones. Saved (0,0,1920,1080) and (1920,0,3840,1080) match the same pair reported
    /// in reverse order; a resolution change on either fails.
    /// </summary>
    private static bool MonitorConfigsMatch(MonitorConfig saved, MonitorConfig current)
    {
        if (saved.Count != current.Count) return false;

        foreach (var savedMon in saved.Monitors)
        {
            bool found = false;
            foreach (var currMon in current.Monitors)
            {
                if (currMon.Left == savedMon.Left && currMon.Top == savedMon.Top &&
                    currMon.Right == savedMon.Right && currMon.Bottom == savedMon.Bottom)
                {
                    found = true;
                    break;
                }
            }
            if (!found) return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the window list first and the monitor set second; returns the number of windows
    /// written, or 0 if anything throws.
    /// </summary>
    public static int SaveLayout()
    {
        try
        {
            Directory.CreateDirectory(LayoutDir);
            var windows = EnumerateWindows();
            var monitorConfig = GetCurrentMonitorConfig();

            File.WriteAllText(LayoutPath, JsonSerializer.Serialize(windows, JsonOptions));
            File.WriteAllText(MonitorPath, JsonSerializer.Serialize(monitorConfig, JsonOptions));
            return windows.Count;
        }
        catch (Exception) { return 0; }
    }

    public static void OnDisplayChange()
    {
        if (Settings.Current.Paused) return;

        lock (_lock)
        {
            var debounceDelay = TimeSpan.FromSeconds(Settings.Current.DebounceDelaySec);

            // Only the first event of a burst stamps the start time; later events just push the
            // timer back.
            if (_debounceTimer == null)
                _firstDisplayChangeTime = DateTime.UtcNow;

            _debounceTimer?.Dispose();
            // One-shot timer: each new event replaces the pending one, so OnDebounceElapsed runs
            // DebounceDelaySec after the last event.
            _debounceTimer = new Timer(_ => OnDebounceElapsed(), null,
                debounceDelay, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// With the defaults of 3 s and 15 s and events at 0, 1 and 2 s, the first check is at 5 s;
    /// while fewer monitors than saved are present it checks again at 8, 11 and 14 s, and at 17 s,
    /// past the 15 s limit, it restores anyway.
    /// </summary>
    private static void OnDebounceElapsed()
    {
        lock (_lock)
        {
            // Pausing between the event and this callback cancels the pending restore.
            if (Settings.Current.Paused)
            {
                _debounceTimer?.Dispose();
                _debounceTimer = null;
                return;
            }

            var debounceDelay = TimeSpan.FromSeconds(Settings.Current.DebounceDelaySec);
            var maxWait = TimeSpan.FromSeconds(Settings.Current.MaxWaitTimeSec);

            var savedConfig = LoadMonitorConfig();
            var currentConfig = GetCurrentMonitorConfig();

            // Restores once at least as many monitors as saved are present, without comparing
            // rectangles; with no saved monitor set it waits out the maximum wait.
            if (savedConfig != null && currentConfig.Count >= savedConfig.Count)
            {
                _debounceTimer?.Dispose();
                _debounceTimer = null;
                RestoreLayout();
                return;
            }

            // Measured from the first event of the burst, not from the latest one.
            if (DateTime.UtcNow - _firstDisplayChangeTime < maxWait)
            {
                _debounceTimer?.Dispose();
                _debounceTimer = new Timer(_ => OnDebounceElapsed(), null,
                    debounceDelay, Timeout.InfiniteTimeSpan);
                return;
            }

            _debounceTimer?.Dispose();
            _debounceTimer = null;

            RestoreLayout();
        }
    }

    /// <summary>
    /// Gives each live window the placement of the first remaining snapshot with the same process
    /// and class name; titles are not compared. A snapshot is removed once it is used, so three
    /// windows of one process take that process's first three snapshots in saved order. Returns the
    /// number of placements applied, and 0 when there is no file, an empty list or an exception.
    /// </summary>
    public static int RestoreLayout()
    {
        try
        {
            if (!File.Exists(LayoutPath)) return 0;
            string json = File.ReadAllText(LayoutPath);
            var windows = JsonSerializer.Deserialize<List<WindowSnapshot>>(json, JsonOptions);
            if (windows == null || windows.Count == 0) return 0;

            var currentHandles = new List<(nint hWnd, string procName, string className)>();
            
            // Same visibility, style and shell-class filter as EnumerateWindows, but without the
            // size check.
            EnumWindows((hWnd, lParam) =>
            {
                if (!IsWindowVisible(hWnd)) return true;
                int exStyle = GetWindowLong(hWnd, GWL_EXSTYLE);
                bool isToolWindow = (exStyle & WS_EX_TOOLWINDOW) != 0;
                bool isAppWindow = (exStyle & WS_EX_APPWINDOW) != 0;
                // Tool windows are skipped unless they also carry WS_EX_APPWINDOW, which gives
                // them a taskbar button.
                if (isToolWindow && !isAppWindow) return true;

                var (procName, className, title) = GetWindowIdentity(hWnd);
                if (string.IsNullOrEmpty(procName) || string.IsNullOrEmpty(title)) return true;
                if (className == "Progman" || className == "WorkerW" || 
                    className == "Shell_TrayWnd" || className == "Shell_SecondaryTrayWnd")
                    return true;

                currentHandles.Add((hWnd, procName, className));
                return true;
            }, IntPtr.Zero);

            int restored = 0;
            foreach (var (hWnd, procName, className) in currentHandles)
            {
                var snapshot = windows.Find(s => s.ProcessName == procName && s.ClassName == className);
                if (snapshot != null)
                {
                    var placement = snapshot.Placement;
                    // length is reset to the struct size, as SetWindowPlacement expects.
                    placement.length = Marshal.SizeOf<WINDOWPLACEMENT>();

                    // showCmd 0 (hidden) and 2 (minimized) are restored as a normal window.
                    if (placement.showCmd == 0 || placement.showCmd == 2)
                        placement.showCmd = SW_SHOWNORMAL;

                    var rect = placement.rcNormalPosition;
                    int width = rect.Right - rect.Left;
                    int height = rect.Bottom - rect.Top;
                    // A non-maximized snapshot whose normal rectangle is under 50 px on either
                    // side is used up without being applied, so that window stays where it is.
                    if (placement.showCmd != SW_SHOWMAXIMIZED)
                    {
                        if (width < 50 || height < 50)
                        {
                            windows.Remove(snapshot);
                            continue;
                        }
                    }

                    SetWindowPlacement(hWnd, ref placement);
                    restored++;
                    windows.Remove(snapshot);
                }
            }
            return restored;
        }
        catch (Exception) { return 0; }
    }

    /// <summary>
    /// Collects what SaveLayout writes: visible windows that are not tool-only, with a process name
    /// and a non-empty title, not desktop or taskbar shell classes, and with a normal rectangle of
    /// at least 50×50.
    /// </summary>
    private static List<WindowSnapshot> EnumerateWindows()
    {
        var snapshots = new List<WindowSnapshot>();
        EnumWindows((hWnd, lParam) =>
        {
            if (!IsWindowVisible(hWnd)) return true;
            int exStyle = GetWindowLong(hWnd, GWL_EXSTYLE);
            bool isToolWindow = (exStyle & WS_EX_TOOLWINDOW) != 0;
            bool isAppWindow = (exStyle & WS_EX_APPWINDOW) != 0;
            if (isToolWindow && !isAppWindow) return true;

            var (procName, className, title) = GetWindowIdentity(hWnd);
            if (string.IsNullOrEmpty(procName) || string.IsNullOrEmpty(title)) return true;
            if (className == "Progman" || className == "WorkerW" || 
                className == "Shell_TrayWnd" || className == "Shell_SecondaryTrayWnd")
                return true;

            var placement = new WINDOWPLACEMENT();
            placement.length = Marshal.SizeOf<WINDOWPLACEMENT>();
            // rcNormalPosition holds the restored-size rectangle, so a maximized or minimized
            // window is measured by its normal bounds.
            GetWindowPlacement(hWnd, ref placement);
            var rect = placement.rcNormalPosition;
            int width = rect.Right - rect.Left;
            int height = rect.Bottom - rect.Top;
            if (width < 50 || height < 50) return true;

            snapshots.Add(new WindowSnapshot
            {
                ProcessName = procName,
                ClassName = className,
                Title = title,
                Placement = placement
            });
            return true;
        }, IntPtr.Zero);
        return snapshots;
    }

    /// <summary>
    /// The process name stays empty if the process cannot be opened or has exited, and both callers
    /// then skip the window.
    /// </summary>
    private static (string procName, string className, string title) GetWindowIdentity(nint hWnd)
    {
        string procName = "";
        try
        {
            GetWindowThreadProcessId(hWnd, out uint pid);
            using var proc = System.Diagnostics.Process.GetProcessById((int)pid);
            procName = proc.ProcessName;
        }
        catch { }

        var sbClass = new StringBuilder(256);
        GetClassName(hWnd, sbClass, sbClass.Capacity);
        string className = sbClass.ToString();

        int titleLen = GetWindowTextLength(hWnd);
        string title = "";
        if (titleLen > 0)
        {
            // Length plus one leaves room for the terminating null.
            var sbTitle = new StringBuilder(titleLen + 1);
            GetWindowText(hWnd, sbTitle, sbTitle.Capacity);
            title = sbTitle.ToString();
        }
        return (procName, className, title);
    }

    private static MonitorConfig GetCurrentMonitorConfig()
    {
        var monitors = new List<MonitorRect>();
        // Records each display monitor's rectangle in virtual-screen coordinates; Count is the
        // list length.
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (nint hMonitor, nint hdcMonitor, ref RECT r, nint dwData) =>
        {
            monitors.Add(new MonitorRect { Left = r.Left, Top = r.Top, Right = r.Right, Bottom = r.Bottom });
            return true;
        }, IntPtr.Zero);
        return new MonitorConfig { Count = monitors.Count, Monitors = monitors };
    }

    public static int GetCurrentMonitorCount() => GetCurrentMonitorConfig().Count;

    /// <summary>
    /// Returns null when monitors.json is missing, unreadable or invalid, which callers treat as no
    /// saved setup.
    /// </summary>
    private static MonitorConfig? LoadMonitorConfig()
    {
        try
        {
            if (!File.Exists(MonitorPath)) return null;
            string json = File.ReadAllText(MonitorPath);
            return JsonSerializer.Deserialize<MonitorConfig>(json, JsonOptions);
        }
        catch { return null; }
    }
}
