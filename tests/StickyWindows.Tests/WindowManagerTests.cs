/*
 * Drives WindowManager against the desktop built by Desktop's helpers. Each test adds windows,
 * saves a layout, moves the windows and checks what restoring does, either directly or through the
 * display-change debounce and the periodic save timer, both of which depend on the shared
 * Settings.Current.
 */
using Xunit;
using static StickyWindows.Win32Api;

namespace StickyWindows.Tests;

public class WindowManagerTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each one starts from Reset: one 1920x1080
    /// monitor, no windows, no layout file, not paused and timers stopped.
    /// </summary>
    public WindowManagerTests() => Desktop.Reset();

    [Fact]
    public void SaveThenRestorePutsAMovedWindowBack()
    {
        var hWnd = Desktop.Window(100, 100, 900, 700);
        Assert.Equal(1, WindowManager.SaveLayout());

        // Move keeps a 400x300 size, so the window becomes (2000, 50, 2400, 350), past the right
        // edge of the 1920-wide monitor.
        Desktop.Move(hWnd, 2000, 50);
        Assert.Equal(1, WindowManager.RestoreLayout());
        Assert.Equal((100, 100, 900, 700), Desktop.Rect(hWnd));
    }

    [Fact]
    public void SaveKeepsOnlyRealAppWindows()
    {
        // Eight windows each carry one trait: hidden, tool window, empty title, one of three shell
        // classes, 40 px wide or 40 px high. The ninth adds WS_EX_APPWINDOW to the tool-window
        // bit. A count of 1 means exactly one of the nine is kept.
        Desktop.Window(0, 0, 800, 600, visible: false);
        Desktop.Window(0, 0, 800, 600, exStyle: WS_EX_TOOLWINDOW);
        Desktop.Window(0, 0, 800, 600, title: "");
        Desktop.Window(0, 0, 800, 600, className: "Progman");
        Desktop.Window(0, 0, 800, 600, className: "WorkerW");
        Desktop.Window(0, 0, 800, 600, className: "Shell_TrayWnd");
        Desktop.Window(0, 0, 40, 600);
        Desktop.Window(0, 0, 800, 40);
        Desktop.Window(0, 0, 800, 600, exStyle: WS_EX_TOOLWINDOW | WS_EX_APPWINDOW);

        Assert.Equal(1, WindowManager.SaveLayout());
    }

    [Fact]
    public void RestoreShowsMinimisedNormalAndGivesEachWindowItsOwnSnapshot()
    {
        // Reset deleted the layout file, so there is nothing to restore and the count is 0.
        Assert.Equal(0, WindowManager.RestoreLayout());

        var minimised = Desktop.Window(0, 0, 800, 600, showCmd: 2);
        var first = Desktop.Window(100, 100, 700, 500);
        var second = Desktop.Window(900, 200, 1500, 800);
        Assert.Equal(3, WindowManager.SaveLayout());

        Desktop.Move(first, 3000, 0);
        // Both windows are moved to the same spot, so only a per-window snapshot can put each back
        // at its own rectangle.
        Desktop.Move(second, 3000, 0);
        Assert.Equal(3, WindowManager.RestoreLayout());
        Assert.Equal(SW_SHOWNORMAL, Desktop.Placement(minimised).showCmd);
        Assert.Equal((100, 100, 700, 500), Desktop.Rect(first));
        Assert.Equal((900, 200, 1500, 800), Desktop.Rect(second));
    }

    [Fact]
    public void DisplayChangeRestoresAfterTheDebounceUnlessPaused()
    {
        Settings.Current.DebounceDelaySec = 1;
        var hWnd = Desktop.Window(100, 100, 900, 700);
        WindowManager.SaveLayout();
        Desktop.Move(hWnd, 2000, 50);

        Settings.Current.Paused = true;
        WindowManager.OnDisplayChange();
        // The wait is longer than the 1 s debounce, so a restore would have happened by now if a
        // paused state did not block it.
        Thread.Sleep(1500);
        Assert.Equal((2000, 50, 2400, 350), Desktop.Rect(hWnd));

        Settings.Current.Paused = false;
        WindowManager.OnDisplayChange();
        // The rectangle is checked straight after the call to show that the restore is deferred by
        // the debounce, not done at once.
        Assert.Equal((2000, 50, 2400, 350), Desktop.Rect(hWnd));
        Assert.True(Desktop.WaitFor(() => Desktop.Rect(hWnd) == (100, 100, 900, 700)));
    }

    [Fact]
    public void PeriodicSaveRunsOnlyWhileTheMonitorsMatch()
    {
        Desktop.Window(100, 100, 900, 700);
        WindowManager.SaveLayout();
        Settings.Current.SaveIntervalSec = 1;
        try
        {
            File.Delete(Desktop.LayoutPath);
            WindowManager.RestartPeriodicSave();
            Assert.True(Desktop.WaitFor(() => File.Exists(Desktop.LayoutPath)));

            WindowManager.Stop();
            // A second monitor at 1920..3840 makes the current monitors differ from those in the
            // saved layout, so no file is expected after more than one interval.
            Desktop.AddMonitor(1920, 0, 3840, 1080);
            File.Delete(Desktop.LayoutPath);
            WindowManager.RestartPeriodicSave();
            Thread.Sleep(1500);
            Assert.False(File.Exists(Desktop.LayoutPath));
        }
        finally
        {
            // Stops the timer so that it cannot write a layout while later tests are running.
            WindowManager.Stop();
        }
    }
}
