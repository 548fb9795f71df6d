/*
 * Hotkey modifier flags and the S and R virtual-key codes; VK_S is the default save key.
 */
namespace StickyWindows;

static class HotkeyManager
{
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;

    public const int VK_S = 0x53;
    public const int VK_R = 0x52;
}
