/*
 * Plain data holders: a monitor setup as a count with screen edge rectangles, and one window's
 * identity by process, class and title together with its Win32 placement.
 */
using System.Text.Json;

namespace StickyWindows;

public class MonitorConfig
{
    public int Count { get; set; }
    public List<MonitorRect> Monitors { get; set; } = new();
}

public class MonitorRect
{
    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }
}

class WindowSnapshot
{
    public string ProcessName { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string Title { get; set; } = "";
    public Win32Api.WINDOWPLACEMENT Placement { get; set; }
}
