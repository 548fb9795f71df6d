/*
 * Shows the app's notification-area icon with a context menu for opening settings, saving and
 * restoring the window layout, pausing automation and quitting. Menu actions call WindowManager
 * directly and report results through balloon tips, while showing the settings window goes through
 * the WPF dispatcher. Init must run first; the other public methods return early while no icon
 * exists.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StickyWindows;

class TrayIcon : IDisposable
{
    private NotifyIcon? _notifyIcon;
    private ContextMenuStrip? _menu;
    private ToolStripMenuItem? _pauseItem;

    public void Init()
    {
        _notifyIcon = new NotifyIcon
        {
            Icon = AppIcon.GetIcon(16),
            Visible = true,
            Text = "StickyWindows",
        };

        // Invoke runs ShowSettings on the WPF dispatcher thread, which owns MainWindow.
        _notifyIcon.DoubleClick += (s, e) =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(ShowSettings);
        };

        BuildMenu();
        _notifyIcon.ContextMenuStrip = _menu;

        UpdateTooltip();
    }

    private void BuildMenu()
    {
        _menu = new ContextMenuStrip();

        _menu.Items.Add(Strings.Get("TraySettings"), null, (s, e) =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(ShowSettings);
        });

        _menu.Items.Add(new ToolStripSeparator());

        // Saves synchronously on the menu's thread; the balloon reports SaveLayout's count, which
        // is 0 on failure.
        _menu.Items.Add(Strings.Get("TraySave"), null, (s, e) =>
        {
            int n = WindowManager.SaveLayout();
            ShowBalloon(Strings.Get("BalloonSavedTitle"),
                Strings.Get("BalloonSavedText", n));
            UpdateTooltip();
        });

        _menu.Items.Add(Strings.Get("TrayRestore"), null, (s, e) =>
        {
            // A result of 0 covers both a missing layout file and no matching window, and both
            // show the no-saved-layout message.
            int n = WindowManager.RestoreLayout();
            if (n > 0)
                ShowBalloon(Strings.Get("BalloonRestoredTitle"), Strings.Get("BalloonRestoredText", n));
            else
                ShowBalloon(Strings.Get("BalloonRestoreFailTitle"), Strings.Get("BalloonRestoreFailText"));
            UpdateTooltip();
        });

        _menu.Items.Add(new ToolStripSeparator());

        _pauseItem = new ToolStripMenuItem(
            Settings.Current.Paused ? Strings.Get("TrayResume") : Strings.Get("TrayPause"));
        _pauseItem.Click += (s, e) =>
        {
            // Pausing flips only the in-memory flag and stops both timers; resuming restarts the
            // periodic save with a full interval before its first tick.
            Settings.Current.Paused = !Settings.Current.Paused;
            _pauseItem.Text = Settings.Current.Paused ? Strings.Get("TrayResume") : Strings.Get("TrayPause");
            if (Settings.Current.Paused)
                WindowManager.Stop();
            else
                WindowManager.RestartPeriodicSave();
            UpdateTooltip();
        };
        _menu.Items.Add(_pauseItem);

        _menu.Items.Add(new ToolStripSeparator());

        _menu.Items.Add(Strings.Get("TrayQuit"), null, (s, e) =>
        {
            System.Windows.Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// Rebuilds the whole menu so every label is fetched again from Strings, and the pause item
    /// shows the current Paused state.
    /// </summary>
    public void RefreshMenu()
    {
        if (_notifyIcon == null) return;
        BuildMenu();
        _notifyIcon.ContextMenuStrip = _menu;
    }

    public void UpdateTooltip()
    {
        if (_notifyIcon == null) return;
        int n = WindowManager.GetCurrentMonitorCount();
        // With n = 2 this gives "StickyWindows — 2 Monitore | Strg+Alt+S/R"; n = 1 drops the
        // trailing e.
        string text = !Settings.Current.Paused
            ? $"StickyWindows — {n} Monitor{(n == 1 ? "" : "e")} | Strg+Alt+S/R"
            : $"StickyWindows — PAUSIERT | {n} Monitor{(n == 1 ? "" : "e")}";
        // Keeps the tooltip to at most 63 characters.
        _notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
    }

    public void ShowBalloon(string title, string text)
    {
        // Does nothing when notifications are off or Init has not run; the tip asks for a 3000 ms
        // timeout.
        if (!Settings.Current.NotificationsEnabled) return;
        if (_notifyIcon == null) return;
        _notifyIcon.ShowBalloonTip(3000, title, text, ToolTipIcon.Info);
    }

    private void ShowSettings()
    {
        // Acts only if the application's MainWindow is a MainWindow; it is then shown and brought
        // to the front.
        var win = System.Windows.Application.Current.MainWindow as MainWindow;
        if (win != null)
        {
            win.Show();
            win.Activate();
        }
    }

    public void Dispose()
    {
        if (_notifyIcon != null)
        {
            // Hiding first takes the icon out of the tray; nulling the field turns later calls and
            // a second Dispose into no-ops.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _notifyIcon = null;
        }
    }
}
