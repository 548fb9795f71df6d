/*
 * Settings window that mirrors Settings.Current into its controls, writes every change back and
 * saves it immediately. It also owns the window handle used for global hotkeys: a message hook
 * forwards display changes to WindowManager and turns hotkey ids 1 and 2 into a layout save or
 * restore, with tray balloons reporting the result. Hotkey text boxes capture a key combination,
 * which is stored and then re-registered. Closing only hides the window, so the handle, hook and
 * hotkeys live as long as the app.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;

namespace StickyWindows;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set while the constructor fills controls, so change handlers fired by LoadSettings do not
    /// save or re-register anything.
    /// </summary>
    private bool _initializing = true;

    public MainWindow()
    {
        InitializeComponent();
        Icon = AppIcon.GetImageSource();
        // The item order is the index mapping used by LoadSettings and Language_Changed: 0 is
        // English, any other stored language falls back to it, and 1 maps to "de".
        cmbLanguage.Items.Add("English");
        cmbLanguage.Items.Add("Deutsch");
        LoadSettings();
        ApplyStrings();
        _initializing = false;
    }

    private void LoadSettings()
    {
        chkAutostart.IsChecked = Settings.Current.AutostartEnabled;
        chkNotifications.IsChecked = Settings.Current.NotificationsEnabled;
        sldDebounce.Value = Settings.Current.DebounceDelaySec;
        sldMaxWait.Value = Settings.Current.MaxWaitTimeSec;
        sldSaveInterval.Value = Settings.Current.SaveIntervalSec;
        cmbLanguage.SelectedIndex = Settings.Current.Language == "de" ? 1 : 0;
        UpdateSliderLabels();
        chkHotkeys.IsChecked = Settings.Current.HotkeysEnabled;
        pnlHotkeyRows.IsEnabled = Settings.Current.HotkeysEnabled;
        txtHotkeySave.Text = ModifiersVkToString(Settings.Current.HotkeySaveModifiers, Settings.Current.HotkeySaveVk);
        txtHotkeyRestore.Text = ModifiersVkToString(Settings.Current.HotkeyRestoreModifiers, Settings.Current.HotkeyRestoreVk);
    }

    private void UpdateSliderLabels()
    {
        lblDebounce.Text = $"{(int)sldDebounce.Value} s";
        lblMaxWait.Text = $"{(int)sldMaxWait.Value} s";
        lblSaveInterval.Text = $"{(int)sldSaveInterval.Value} s";
    }

    private void ApplyStrings()
    {
        Title = Strings.Get("SettingsTitle");
        grpGeneral.Header = Strings.Get("General");
        grpTiming.Header = Strings.Get("Timing");
        grpLanguage.Header = Strings.Get("Language");
        chkAutostart.Content = Strings.Get("StartWithWindows");
        chkNotifications.Content = Strings.Get("ShowNotifications");
        lblDebounceTitle.Text = Strings.Get("DebounceDelay");
        lblMaxWaitTitle.Text = Strings.Get("MaxWaitTime");
        lblSaveIntervalTitle.Text = Strings.Get("SaveInterval");
        btnAbout.Content = Strings.Get("About");

        grpHotkeys.Header = Strings.Get("HotkeyGroup");
        chkHotkeys.Content = Strings.Get("HotkeysEnabled");
        lblHotkeySave.Text = Strings.Get("HotkeySaveLabel");
        lblHotkeyRestore.Text = Strings.Get("HotkeyRestoreLabel");
        btnResetSave.Content = Strings.Get("HotkeyReset");
        btnResetRestore.Content = Strings.Get("HotkeyReset");
    }

    /// <summary>
    /// The window handle exists only from this point on, so the hook and hotkey registration cannot
    /// happen in the constructor.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        var source = PresentationSource.FromVisual(this) as HwndSource;
        source!.AddHook(WndProc);
        RegisterHotkeys();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Display changes only notify WindowManager and are left unhandled, so default processing
        // continues.
        if (msg == 0x007E)
        {
            WindowManager.OnDisplayChange();
        }
        else if (msg == 0x0312)
        {
            // wParam carries the id passed to RegisterHotKey, so 1 is save and 2 is restore.
            int id = wParam.ToInt32();
            var tray = ((App)Application.Current).Tray;
            if (id == 1)
            {
                int saved = WindowManager.SaveLayout();
                tray?.ShowBalloon(Strings.Get("BalloonSavedTitle"), Strings.Get("BalloonSavedText", saved));
                tray?.UpdateTooltip();
            }
            else if (id == 2)
            {
                int restored = WindowManager.RestoreLayout();
                // A count of zero is reported as a failed restore rather than as zero windows
                // restored.
                if (restored > 0)
                    tray?.ShowBalloon(Strings.Get("BalloonRestoredTitle"), Strings.Get("BalloonRestoredText", restored));
                else
                    tray?.ShowBalloon(Strings.Get("BalloonRestoreFailTitle"), Strings.Get("BalloonRestoreFailText"));
                tray?.UpdateTooltip();
            }
            // Marked handled only for hotkey messages.
            handled = true;
        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Unregistering first lets a changed combination or a disabled setting drop the old
    /// registrations before any new ones are added.
    /// </summary>
    public void RegisterHotkeys()
    {
        UnregisterHotkeys();
        if (!Settings.Current.HotkeysEnabled) return;

        var hwnd = new WindowInteropHelper(this).Handle;
        Win32Api.RegisterHotKey(hwnd, 1, Settings.Current.HotkeySaveModifiers, Settings.Current.HotkeySaveVk);
        Win32Api.RegisterHotKey(hwnd, 2, Settings.Current.HotkeyRestoreModifiers, Settings.Current.HotkeyRestoreVk);
    }

    /// <summary>
    /// Unregistering an id that was never registered is harmless here, so this is also used before
    /// the first registration and on exit.
    /// </summary>
    public void UnregisterHotkeys()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        Win32Api.UnregisterHotKey(hwnd, 1);
        Win32Api.UnregisterHotKey(hwnd, 2);
    }

    private void HotkeysEnabled_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        Settings.Current.HotkeysEnabled = chkHotkeys.IsChecked == true;
        pnlHotkeyRows.IsEnabled = Settings.Current.HotkeysEnabled;
        Settings.Save();
        RegisterHotkeys();
    }

    private void HotkeyBox_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is System.Windows.Controls.TextBox tb) tb.SelectAll();
    }

    private void HotkeyBox_LostFocus(object sender, RoutedEventArgs e) { }

    /// <summary>
    /// Handled stops the text box from typing the key itself. Modifier-only presses give vk 0 and
    /// are skipped, so the user can hold Ctrl and Alt before pressing the final key.
    /// </summary>
    private void HotkeySave_KeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
        var (mods, vk) = GetModsVk(e);
        if (vk == 0) return;
        Settings.Current.HotkeySaveModifiers = mods;
        Settings.Current.HotkeySaveVk = vk;
        txtHotkeySave.Text = ModifiersVkToString(mods, vk);
        Settings.Save();
        RegisterHotkeys();
    }

    private void HotkeyRestore_KeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
        var (mods, vk) = GetModsVk(e);
        if (vk == 0) return;
        Settings.Current.HotkeyRestoreModifiers = mods;
        Settings.Current.HotkeyRestoreVk = vk;
        txtHotkeyRestore.Text = ModifiersVkToString(mods, vk);
        Settings.Save();
        RegisterHotkeys();
    }

    private void ResetSave_Click(object sender, RoutedEventArgs e)
    {
        // Resets to Ctrl+Alt+S.
        Settings.Current.HotkeySaveModifiers = Win32Api.MOD_CONTROL | Win32Api.MOD_ALT;
        Settings.Current.HotkeySaveVk = HotkeyManager.VK_S;
        txtHotkeySave.Text = ModifiersVkToString(Settings.Current.HotkeySaveModifiers, Settings.Current.HotkeySaveVk);
        Settings.Save();
        RegisterHotkeys();
    }

    private void ResetRestore_Click(object sender, RoutedEventArgs e)
    {
        // Resets to Ctrl+Alt+R.
        Settings.Current.HotkeyRestoreModifiers = Win32Api.MOD_CONTROL | Win32Api.MOD_ALT;
        Settings.Current.HotkeyRestoreVk = HotkeyManager.VK_R;
        txtHotkeyRestore.Text = ModifiersVkToString(Settings.Current.HotkeyRestoreModifiers, Settings.Current.HotkeyRestoreVk);
        Settings.Save();
        RegisterHotkeys();
    }

    private static (int mods, int vk) GetModsVk(KeyEventArgs e)
    {
        // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
        var key = (e.Key == Key.System) ? e.SystemKey : e.Key;
        // A lone modifier is not a usable hotkey, so (0, 0) tells the caller to keep waiting.
        if (key is Key.LWin or Key.RWin or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift)
            return (0, 0);
        // Only Ctrl, Alt and Shift are recorded; a held Windows key adds no flag.
        var modifiers = Keyboard.Modifiers;
        int mods = 0;
        if (modifiers.HasFlag(ModifierKeys.Control)) mods |= Win32Api.MOD_CONTROL;
        if (modifiers.HasFlag(ModifierKeys.Alt)) mods |= Win32Api.MOD_ALT;
        if (modifiers.HasFlag(ModifierKeys.Shift)) mods |= Win32Api.MOD_SHIFT;
        // For example, Ctrl+Shift+S gives mods MOD_CONTROL | MOD_SHIFT and the virtual key of S.
        int vk = KeyInterop.VirtualKeyFromKey(key);
        return (mods, vk);
    }

    /// <summary>
    /// Builds the shown text in a fixed Ctrl, Alt, Shift order; Ctrl+Alt with the S key gives
    /// "Ctrl+Alt+S".
    /// </summary>
    private static string ModifiersVkToString(int modifiers, int vk)
    {
        string s = "";
        if ((modifiers & Win32Api.MOD_CONTROL) != 0) s += "Ctrl+";
        if ((modifiers & Win32Api.MOD_ALT) != 0) s += "Alt+";
        if ((modifiers & Win32Api.MOD_SHIFT) != 0) s += "Shift+";
        var key = KeyInterop.KeyFromVirtualKey(vk);
        // A virtual key with no WPF Key is shown as two or more hex digits, such as 0xFF.
        s += key != Key.None ? key.ToString() : $"0x{vk:X2}";
        return s;
    }

    /// <summary>
    /// Cancelling the close keeps the handle alive, since the hook and hotkeys depend on it.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        e.Cancel = true;
        Hide();
    }

    private void Autostart_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        var val = chkAutostart.IsChecked == true;
        Settings.Current.AutostartEnabled = val;
        // The registry is updated along with the setting, and any registry failure is ignored.
        AutostartHelper.SetAutostart(val);
        Settings.Save();
    }

    private void Notifications_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        Settings.Current.NotificationsEnabled = chkNotifications.IsChecked == true;
        Settings.Save();
    }

    private void Debounce_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_initializing) return;
        // The cast truncates, so a slider value of 2.7 is stored as 2 seconds.
        int val = (int)sldDebounce.Value;
        Settings.Current.DebounceDelaySec = val;
        lblDebounce.Text = $"{val} s";
        Settings.Save();
    }

    private void MaxWait_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_initializing) return;
        int val = (int)sldMaxWait.Value;
        Settings.Current.MaxWaitTimeSec = val;
        lblMaxWait.Text = $"{val} s";
        Settings.Save();
    }

    private void SaveInterval_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_initializing) return;
        int val = (int)sldSaveInterval.Value;
        Settings.Current.SaveIntervalSec = val;
        lblSaveInterval.Text = $"{val} s";
        Settings.Save();
        // Restarted so the new interval takes effect without waiting for the old timer.
        WindowManager.RestartPeriodicSave();
    }

    private void Language_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        Settings.Current.Language = cmbLanguage.SelectedIndex == 1 ? "de" : "en";
        Settings.Save();
        // Relabels this window and rebuilds the tray menu in the new language.
        ApplyStrings();
        ((App)System.Windows.Application.Current).Tray?.RefreshMenu();
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new AboutWindow { Owner = this };
        dlg.ShowDialog();
    }

}
