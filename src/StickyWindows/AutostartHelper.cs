/*
 * Turns starting with Windows on or off through a value under the current user's Run registry key,
 * storing the running executable's path under the app name.
 */
using Microsoft.Win32;

namespace StickyWindows;

internal static class AutostartHelper
{
    private const string AppName = "StickyWindows";
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// Every exception is swallowed, so callers get no signal when the key cannot be opened or
    /// written.
    /// </summary>
    public static void SetAutostart(bool enable)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, true);
            if (key == null) return;
            if (enable)
            {
                var exe = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exe))
                    key.SetValue(AppName, exe);
            }
            else
            {
                // The false argument makes deleting a missing value a no-op instead of an error.
                key.DeleteValue(AppName, false);
            }
        }
        catch (Exception) { }
    }

    public static bool IsAutostartEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, false);
            // Enabled means only that the value exists; its path is not compared to the current
            // executable.
            return key?.GetValue(AppName) != null;
        }
        catch
        {
            return false;
        }
    }
}
