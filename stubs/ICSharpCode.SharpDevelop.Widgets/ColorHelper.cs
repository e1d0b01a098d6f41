// Stands in for SharpDevelop's ColorHelper (ICSharpCode.SharpDevelop.Widgets): colour text parsing and the
// RGB <-> HSV conversions. Uses no WPF control types.
using System;
using System.Windows.Media;

namespace ICSharpCode.SharpDevelop.Widgets
{
    public static class ColorHelper
    {
        /// <summary>Parses a colour name ("Red") or a hex form ("#FF0000", "#80FF0000", "FF0000");
        /// throws (FormatException) when the text is no colour.</summary>
        public static Color ColorFromString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                throw new FormatException("No colour given.");
            s = s.Trim();
            object color;
            try
            {
                color = ColorConverter.ConvertFromString(s);
            }
            catch (FormatException)
            {
                // a hex form written without its '#'
                color = ColorConverter.ConvertFromString("#" + s);
            }
            return (Color)color;
        }

        /// <summary>h in degrees 0..360, s and v 0..1 from r, g, b 0..1.</summary>
        public static void HsvFromRgb(double r, double g, double b, out double h, out double s, out double v)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            v = max;
            s = max == 0 ? 0 : delta / max;
            if (delta == 0)
                h = 0;
            else if (max == r)
                h = 60 * (((g - b) / delta) % 6);
            else if (max == g)
                h = 60 * ((b - r) / delta + 2);
            else
                h = 60 * ((r - g) / delta + 4);
            if (h < 0)
                h += 360;
        }

        /// <summary>The opaque colour of h (degrees), s and v (0..1).</summary>
        public static Color ColorFromHsv(double h, double s, double v)
        {
            h = ((h % 360) + 360) % 360;
            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60) % 2 - 1));
            double m = v - c;
            double r, g, b;
            if (h < 60) { r = c; g = x; b = 0; }
            else if (h < 120) { r = x; g = c; b = 0; }
            else if (h < 180) { r = 0; g = c; b = x; }
            else if (h < 240) { r = 0; g = x; b = c; }
            else if (h < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        static byte ToByte(double value)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
