/*
 * Saves Settings and loads them back, checks that out-of-range values come back clamped and that
 * an unreadable settings file leaves the defaults, and checks that Strings looks text up by
 * Settings.Current.Language. The tests change the shared Settings.Current and leave it changed.
 */
using Xunit;

namespace StickyWindows.Tests;

public class SettingsTests
{
    /// <summary>
    /// Lies beside layout.json in the temporary profile set up at module load.
    /// </summary>
    static readonly string SettingsPath = Path.Combine(Desktop.DataDir, "settings.json");

    [Fact]
    public void SaveThenLoadKeepsTheValuesAndClampsThoseOutOfRange()
    {
        Settings.Current.NotificationsEnabled = false;
        Settings.Current.Language = "de";
        Settings.Current.DebounceDelaySec = 7;
        Settings.Current.HotkeySaveVk = 0x41;
        // Both 500 and 1 are expected to come back as 60 and 10 after Load, while the debounce of
        // 7 passes through unchanged.
        Settings.Current.MaxWaitTimeSec = 500;
        Settings.Current.SaveIntervalSec = 1;
        Settings.Save();
        Settings.Load();

        Assert.False(Settings.Current.NotificationsEnabled);
        Assert.Equal("de", Settings.Current.Language);
        Assert.Equal(7, Settings.Current.DebounceDelaySec);
        Assert.Equal(0x41, Settings.Current.HotkeySaveVk);
        Assert.Equal(60, Settings.Current.MaxWaitTimeSec);
        Assert.Equal(10, Settings.Current.SaveIntervalSec);
    }

    [Fact]
    public void BrokenSettingsFileLeavesTheDefaults()
    {
        // Loading an empty object first sets defaults, whatever an earlier test left in Current;
        // the truncated JSON that follows must then leave them as they are.
        File.WriteAllText(SettingsPath, "{}");
        Settings.Load();
        File.WriteAllText(SettingsPath, "{ \"DebounceDelaySec\": ");
        Settings.Load();

        Assert.Equal(3, Settings.Current.DebounceDelaySec);
        Assert.Equal("en", Settings.Current.Language);
        Assert.Equal(HotkeyManager.VK_S, Settings.Current.HotkeySaveVk);
    }

    [Fact]
    public void StringsFollowTheLanguage()
    {
        Settings.Current.Language = "de";
        Assert.Equal("Layout speichern", Strings.Get("TraySave"));
        Settings.Current.Language = "en";
        Assert.Equal("Save layout", Strings.Get("TraySave"));
        // An unknown key comes back as the key itself, and a format argument fills its slot, so 3
        // gives "3 windows saved.".
        Assert.Equal("NoSuchKey", Strings.Get("NoSuchKey"));
        Assert.Equal("3 windows saved.", Strings.Get("BalloonSavedText", 3));
    }
}
