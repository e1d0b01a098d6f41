/*
 * Holds a gray palette and applies a fixed flat style to the virtual keyboard and to buttons. Each
 * Apply overwrites every property it lists, so calling it after custom settings replaces them.
 */
namespace Jalvador.HMIClient
{
    using System.Drawing;
    using Jalvador.HMI.Controls;
    using Jalvador.HMI.Controls.Rendering;
    using Jalvador.HMI.Support;

    internal class DefaultUIStyling
    {
        public static Color s_colorDarkGrayBkg = Color.FromArgb(102, 102, 102);
        public static Color s_colorGrayBkg = Color.FromArgb(0xcc, 0xcc, 0xcc);
        public static Color s_colorGray1Bkg = Color.FromArgb(0xc0, 0xc0, 0xc0);
        public static Color s_colorGray2Bkg = Color.FromArgb(0xa5, 0xa5, 0xa5);

        public static void Apply(TVBVirtKeyBoard kbd)
        {
            kbd.CloseOnLostFocus = true;
            kbd.ButtonBackColor = s_colorGray2Bkg;
            kbd.ButtonForeColor = Color.Black;
            kbd.ButtonRenderingStyle = RenderingStyle.Flat;
            kbd.ButtonCornerRadius = 3;
            // The 12-point size is converted to pixels before the lookup, so the keyboard font is
            // requested from the shared cache by pixel size.
            kbd.Font = FontCache.GetFont("Tahoma", FontCache.PointsToPixels(12f), FontStyle.Bold, true);
        }

        public static void Apply(TVBButton btn)
        {
            btn.BackColor = s_colorGray1Bkg;
            // Button text reuses the dark gray background color as its foreground.
            btn.ForeColor = s_colorDarkGrayBkg;
            btn.ButtonRenderingStyle = RenderingStyle.Flat;
            btn.ButtonCornerRadius = 3;
        }
    }
}
