namespace Jalvador.HMIComponents.Editor
{
    using System;

    /// <summary>
    /// RGB and HSV conversions for the editor's colour scheme. Hue is in degrees (0..360); the
    /// value has the scale of the RGB components given (0..1 or 0..255), and RgbFromHsv returns
    /// components on that same scale.
    /// </summary>
    internal static class ColorHelper
    {
        public static void HsvFromRgb(double r, double g, double b, out double h, out double s, out double v)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;

            v = max;
            s = max > 0 ? delta / max : 0;

            if (delta <= 0)
                h = 0;
            else if (max == r)
                h = 60 * ((g - b) / delta);
            else if (max == g)
                h = 60 * ((b - r) / delta + 2);
            else
                h = 60 * ((r - g) / delta + 4);

            if (h < 0)
                h += 360;
        }

        /// <summary>
        /// A hue outside 0..360 is wrapped, so a shifted hue can be passed as it is.
        /// </summary>
        public static void RgbFromHsv(double h, double s, double v, out double r, out double g, out double b)
        {
            h %= 360;
            if (h < 0)
                h += 360;

            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60) % 2 - 1));
            double m = v - c;

            switch ((int)(h / 60))
            {
                case 0: r = c; g = x; b = 0; break;
                case 1: r = x; g = c; b = 0; break;
                case 2: r = 0; g = c; b = x; break;
                case 3: r = 0; g = x; b = c; break;
                case 4: r = x; g = 0; b = c; break;
                default: r = c; g = 0; b = x; break;
            }

            r += m;
            g += m;
            b += m;
        }
    }
}
