/*
 * Starts the tray app: it loads settings, creates the tray icon and a hidden settings window that
 * owns the hotkeys, saves the current layout at once and starts periodic saves. It also saves
 * again when the system suspends. On exit it unhooks the power event, unregisters hotkeys, stops
 * WindowManager and disposes the tray.
 */
using System.Windows;
using Microsoft.Win32;

namespace StickyWindows;

public partial class App : Application
{
    private TrayIcon? _tray;
    private MainWindow? _hiddenWindow;

    internal TrayIcon? Tray => _tray;

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        Settings.Load();

        _tray = new TrayIcon();
        _tray.Init();

        _hiddenWindow = new MainWindow();
        // Show followed by Hide creates the window handle, which runs the hook and hotkey setup,
        // without leaving the window on screen.
        _hiddenWindow.Show();
        _hiddenWindow.Hide();

        // Saves once at startup so a layout is available before the first periodic save.
        WindowManager.SaveLayout();
        WindowManager.StartPeriodicSave();
        _tray.UpdateTooltip();

        SystemEvents.PowerModeChanged += OnPowerModeChanged;
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Suspend)
        {
            WindowManager.SaveLayout();
        }
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
        // The static system event must be unsubscribed, or it keeps a reference to this handler.
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        _hiddenWindow?.UnregisterHotkeys();
        WindowManager.Stop();
        _tray?.Dispose();
    }
}
