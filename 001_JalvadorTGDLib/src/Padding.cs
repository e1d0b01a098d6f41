using System;
using System.Globalization;
using System.Linq;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// The design's text of a Jalvador.HMI.Support.Padding property value: "left,top,right,bottom"
    /// in pixels, or one number for all four sides. Used to scale the value when a page is
    /// resized.
    /// </summary>
    public struct Padding
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Padding(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Numbers may be separated by ',', ';' or spaces. Throws FormatException for any other
        /// count than one or four.
        /// </summary>
        public static Padding FromString(string s)
        {
            int[] values = s.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => int.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();
            if (values.Length == 1)
                return new Padding(values[0], values[0], values[0], values[0]);
            if (values.Length == 4)
                return new Padding(values[0], values[1], values[2], values[3]);
            throw new FormatException(String.Format("'{0}' is not a padding", s));
        }

        /// <summary>
        /// Left and right scale horizontally, top and bottom vertically, rounded to whole pixels.
        /// </summary>
        public static Padding Scale(Padding p, float scaleX, float scaleY)
        {
            return new Padding((int)Math.Round(p.Left * scaleX), (int)Math.Round(p.Top * scaleY),
                (int)Math.Round(p.Right * scaleX), (int)Math.Round(p.Bottom * scaleY));
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }
}
