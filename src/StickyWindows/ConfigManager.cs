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
