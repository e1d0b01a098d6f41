using System.Linq;
using System.Windows;
using Forms = System.Windows.Forms;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Brings back windows whose saved position lies off every display, for example after a
    /// monitor was removed.
    /// </summary>
    public static class WindowLocationCorrector
    {
        /// <summary>
        /// True when the window's title bar area lies on one of the displays.
        /// </summary>
        public static bool IsAccessibleFromAnyDisplay(Window window)
        {
            var titleBar = new System.Drawing.Rectangle((int)window.Left, (int)window.Top, (int)System.Math.Max(window.ActualWidth, window.Width > 0 ? window.Width : 0), (int)SystemParameters.CaptionHeight + 1);
            return Forms.Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(titleBar));
        }

        public static void CenterOnClosestDisplay(Window window)
        {
            var point = new System.Drawing.Point((int)window.Left, (int)window.Top);
            CenterOn(window, Forms.Screen.FromPoint(point).WorkingArea);
        }

        public static void CenterWindowOnPrimaryScreen(Window window)
        {
            CenterOn(window, Forms.Screen.PrimaryScreen.WorkingArea);
        }

        private static void CenterOn(Window window, System.Drawing.Rectangle area)
        {
            double width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
            double height = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
            if (double.IsNaN(width)) width = 0;
            if (double.IsNaN(height)) height = 0;
            window.Left = area.Left + (area.Width - width) / 2;
            window.Top = area.Top + (area.Height - height) / 2;
        }
    }
}
