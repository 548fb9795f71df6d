/*
 * Draws the app icon in code with System.Drawing and caches it, so each size is rendered once per
 * process. GetIcon serves a 16 or 32 pixel System.Drawing icon for callers that need a GDI icon.
 * GetImageSource converts the cached 32 pixel icon into a WPF ImageSource for window and image
 * sources. All three cache fields are filled lazily on first request and never cleared.
 */
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace StickyWindows;

internal static class AppIcon
{
    private static System.Drawing.Icon? _icon16;
    private static System.Drawing.Icon? _icon32;
    private static ImageSource? _imageSource;

    /// <summary>
    /// Any size up to 16 returns the 16 pixel icon; every larger value, such as 24 or 48, falls
    /// back to the 32 pixel one.
    /// </summary>
    public static System.Drawing.Icon GetIcon(int size = 32)
    {
        if (size <= 16)
        {
            _icon16 ??= RenderIcon(16);
            return _icon16;
        }
        _icon32 ??= RenderIcon(32);
        return _icon32;
    }

    public static ImageSource GetImageSource()
    {
        // Built from the 32 pixel icon's handle, so it depends on GetIcon having cached that icon
        // first.
        _imageSource ??= Imaging.CreateBitmapSourceFromHIcon(
            GetIcon().Handle,
            System.Windows.Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());
        return _imageSource;
    }

    private static System.Drawing.Icon RenderIcon(int size)
    {
        using var bmp = new System.Drawing.Bitmap(size, size);
        using var g = System.Drawing.Graphics.FromImage(bmp);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        g.Clear(System.Drawing.Color.Transparent);

        // Coordinates are laid out on a 32 unit grid and scaled; for size 16, s is 0.5, so the
        // circle sits at (3,1) and is 10 by 10 pixels.
        float s = (float)size / 32;
        using var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0, 120, 212));
        g.FillEllipse(brush,
            6 * s, 2 * s,
            20 * s, 20 * s);

        using var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, 200, 200), 2.5f * s);
        pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
        pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
        g.DrawLine(pen, 16 * s, 20 * s, 16 * s, 30 * s);

        using var shine = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(80, 255, 255, 255));
        // The semi-transparent highlight sits 4 units right and 3 down from the circle's corner,
        // inside its upper left part.
        g.FillEllipse(shine,
            (6 + 4) * s, (2 + 3) * s,
            8 * s, 8 * s);

        // The bitmap is disposed on return, but the icon wraps the separate handle that GetHicon
        // created.
        return System.Drawing.Icon.FromHandle(bmp.GetHicon());
    }
}
