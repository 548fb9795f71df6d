/*
 * Holds the user's preferences as one shared instance in Settings.Current, read from and written
 * to settings.json under the roaming application-data folder, and supplies English or German
 * interface text chosen by that instance's Language. Load replaces Current with the deserialized
 * file, forces the timing values into range, then syncs AutostartEnabled with the real autostart
 * state; Save clamps again before writing. Strings.Get reads Settings.Current on every call, so a
 * language change reaches any text fetched afresh.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StickyWindows;

/// <summary>
/// Each property initializer is the default kept when the file is missing, unreadable or lacks that
/// property.
/// </summary>
class Settings
{
    /// <summary>
    /// Same folder WindowManager uses for its layout files.
    /// </summary>
    static readonly string SettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StickyWindows");
    static readonly string SettingsPath = Path.Combine(SettingsDir, "settings.json");

    static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Load replaces this whole instance; other classes read and change it in place, and Save
    /// persists whatever they changed.
    /// </summary>
    public static Settings Current { get; private set; } = new();

    public bool AutostartEnabled { get; set; } = true;
    public bool NotificationsEnabled { get; set; } = true;
    public int DebounceDelaySec { get; set; } = 3;
    public int MaxWaitTimeSec { get; set; } = 15;
    public int SaveIntervalSec { get; set; } = 60;
    public string Language { get; set; } = "en";

    public int HotkeySaveModifiers { get; set; } = (int)(HotkeyManager.MOD_CONTROL | HotkeyManager.MOD_ALT);
    public int HotkeySaveVk { get; set; } = HotkeyManager.VK_S;
    public int HotkeyRestoreModifiers { get; set; } = (int)(HotkeyManager.MOD_CONTROL | HotkeyManager.MOD_ALT);
    public int HotkeyRestoreVk { get; set; } = HotkeyManager.VK_R;
    public bool HotkeysEnabled { get; set; } = true;

    /// <summary>
    /// Kept out of the JSON, so automation starts unpaused after each launch and the tray toggle
    /// lasts only for the session.
    /// </summary>
    [JsonIgnore]
    public bool Paused { get; set; }

    /// <summary>
    /// Any read or parse error is swallowed, and Current keeps its earlier values, which start as
    /// the defaults.
    /// </summary>
    public static void Load()
    {
        try
        {
            if (File.Exists(SettingsPath))
            {
                string json = File.ReadAllText(SettingsPath);
                // A file holding just the JSON literal null yields null, and Current is then left
                // untouched.
                var loaded = JsonSerializer.Deserialize<Settings>(json, JsonOptions);
                if (loaded != null)
                {
                    Current = loaded;
                    // Clamp runs only on a loaded instance; the defaults are already in range.
                    Clamp();
                }
            }
        }
        catch (Exception) { }

        // With no settings file yet, autostart is switched on when the default asks for it; a file
        // that exists but failed to parse does not trigger this.
        if (!File.Exists(SettingsPath) && Current.AutostartEnabled)
        {
            AutostartHelper.SetAutostart(true);
        }

        // Whatever was stored, this value ends up mirroring the autostart state AutostartHelper
        // reports, so an outside change to autostart wins over the file.
        Current.AutostartEnabled = AutostartHelper.IsAutostartEnabled();
    }

    /// <summary>
    /// Errors such as an unwritable folder are swallowed, so callers get no signal that nothing was
    /// written.
    /// </summary>
    public static void Save()
    {
        try
        {
            Clamp();
            Directory.CreateDirectory(SettingsDir);
            string json = JsonSerializer.Serialize(Current, JsonOptions);
            File.WriteAllText(SettingsPath, json);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Bounds the timing values in place: a debounce of 0 becomes 1 s, a max wait of 120 becomes 60
    /// s, and a save interval of 5 becomes 10 s.
    /// </summary>
    static void Clamp()
    {
        Current.DebounceDelaySec = Math.Clamp(Current.DebounceDelaySec, 1, 10);
        Current.MaxWaitTimeSec = Math.Clamp(Current.MaxWaitTimeSec, 5, 60);
        Current.SaveIntervalSec = Math.Clamp(Current.SaveIntervalSec, 10, 300);
    }
}

static class Strings
{
    /// <summary>
    /// Both tables share the same keys; values containing {0} are format strings for the params
    /// overload of Get.
    /// </summary>
    static readonly Dictionary<string, string> EN = new()
    {
        ["SettingsTitle"]      = "StickyWindows — Settings",
        ["AboutTitle"]         = "About StickyWindows",
        ["General"]            = "General",
        ["Timing"]             = "Timing",
        ["Language"]           = "Language",
        ["StartWithWindows"]   = "Start with Windows",
        ["ShowNotifications"]  = "Show notifications",
        ["DebounceDelay"]      = "Debounce delay",
        ["MaxWaitTime"]        = "Max. wait time",
        ["SaveInterval"]       = "Save interval",
        ["About"]              = "About…",
        ["AboutDescription"]   = "Prevents windows from jumping to the wrong monitor when displays turn off/on.",
        ["OK"]                 = "OK",
        ["TraySettings"]       = "Settings",
        ["TraySave"]           = "Save layout",
        ["TrayRestore"]        = "Restore layout",
        ["TrayQuit"]           = "Quit",
        ["HotkeyGroup"]        = "Hotkeys",
        ["HotkeysEnabled"]     = "Enable hotkeys",
        ["HotkeySaveLabel"]    = "Save layout:",
        ["HotkeyRestoreLabel"] = "Restore layout:",
        ["HotkeyReset"]        = "↺",
        ["TrayPause"]          = "Pause automation",
        ["TrayResume"]         = "Resume automation",
        ["BalloonSavedTitle"]    = "Layout saved",
        ["BalloonSavedText"]     = "{0} windows saved.",
        ["BalloonRestoredTitle"]  = "Layout restored",
        ["BalloonRestoredText"]   = "{0} windows restored.",
        ["BalloonRestoreFailTitle"] = "Restore",
        ["BalloonRestoreFailText"]  = "No saved layout found.",
    };

    static readonly Dictionary<string, string> DE = new()
    {
        ["SettingsTitle"]      = "StickyWindows — Einstellungen",
        ["AboutTitle"]         = "Über StickyWindows",
        ["General"]            = "Allgemein",
        ["Timing"]             = "Timing",
        ["Language"]           = "Sprache",
        ["StartWithWindows"]   = "Mit Windows starten",
        ["ShowNotifications"]  = "Benachrichtigungen anzeigen",
        ["DebounceDelay"]      = "Debounce-Verzögerung",
        ["MaxWaitTime"]        = "Max. Wartezeit",
        ["SaveInterval"]       = "Speicher-Intervall",
        ["About"]              = "Über…",
        ["AboutDescription"]   = "Verhindert, dass Fenster beim Ein-/Ausschalten von Monitoren auf den falschen Bildschirm springen.",
        ["OK"]                 = "OK",
        ["TraySettings"]       = "Einstellungen",
        ["TraySave"]           = "Layout speichern",
        ["TrayRestore"]        = "Layout wiederherstellen",
        ["TrayQuit"]           = "Beenden",
        ["HotkeyGroup"]        = "Hotkeys",
        ["HotkeysEnabled"]     = "Hotkeys aktivieren",
        ["HotkeySaveLabel"]    = "Layout speichern:",
        ["HotkeyRestoreLabel"] = "Layout wiederherstellen:",
        ["HotkeyReset"]        = "↺",
        ["TrayPause"]          = "Automatik pausieren",
        ["TrayResume"]         = "Automatik fortsetzen",
        ["BalloonSavedTitle"]    = "Layout gespeichert",
        ["BalloonSavedText"]     = "{0} Fenster gespeichert.",
        ["BalloonRestoredTitle"]  = "Layout wiederhergestellt",
        ["BalloonRestoredText"]   = "{0} Fenster wiederhergestellt.",
        ["BalloonRestoreFailTitle"] = "Wiederherstellung",
        ["BalloonRestoreFailText"]  = "Kein gespeichertes Layout gefunden.",
    };

    /// <summary>
    /// Any Language other than exactly "de" falls back to English, and an unknown key returns the
    /// key itself instead of throwing.
    /// </summary>
    public static string Get(string key)
    {
        var dict = Settings.Current.Language == "de" ? DE : EN;
        return dict.TryGetValue(key, out string? val) ? val : key;
    }

    /// <summary>
    /// For example, Get("BalloonSavedText", 4) gives "4 windows saved." in English.
    /// </summary>
    public static string Get(string key, params object[] args)
    {
        return string.Format(Get(key), args);
    }
}
