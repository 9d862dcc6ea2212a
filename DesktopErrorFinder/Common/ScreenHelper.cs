using System;
using System.Drawing;

namespace DesktopErrorFinder.Common
{
    /// <summary>
    /// UI Automation reports screen pixels; an overlay that draws over them works in units of 96 per inch at its
    /// own DPI, so a width of 30 screen pixels at 144 DPI becomes 20 overlay units.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// Set by the overlay from its own DPI; 96 until then.
        /// </summary>
        public static double OverlayPixelsPerInchX { get; set; } = 96;

        public static double OverlayPixelsPerInchY { get; set; } = 96;

        public static Rectangle ScaleForDpi(Rectangle rectangle)
        {
            return Scale(rectangle, OverlayPixelsPerInchX, OverlayPixelsPerInchY);
        }

        /// <summary>
        /// The same scaling with the screen's own DPI, as Windows Forms reports it.
        /// </summary>
        public static Rectangle ScaleToScreenDpi(Rectangle rectangle)
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return Scale(rectangle, graphics.DpiX, graphics.DpiY);
        }

        private static Rectangle Scale(Rectangle r, double dpiX, double dpiY)
        {
            return new Rectangle((r.X * 96 / dpiX).ToInt(), (r.Y * 96 / dpiY).ToInt(),
                (r.Width * 96 / dpiX).ToInt(), (r.Height * 96 / dpiY).ToInt());
        }
    }
}
