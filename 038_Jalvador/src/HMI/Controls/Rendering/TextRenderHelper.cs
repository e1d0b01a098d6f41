/*
 * Draws and measures text with the GDI-based TextRenderer while callers pass GDI+ style arguments
 * such as SolidBrush, RectangleF and StringFormat. ToFormatFlags turns a StringFormat into
 * TextFormatFlags, and both rectangle overloads use it, while the point overload passes no flags.
 * Only the brush's color is used, and float coordinates are truncated to int before drawing.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Jalvador.HMI.Controls.Rendering
{
    internal static class TextRenderHelper
    {
        /// <summary>
        /// A null format gives Default; otherwise one flag at most is OR-ed in from each
        /// StringFormat property group below.
        /// </summary>
        static TextFormatFlags ToFormatFlags(StringFormat format)
        {
            if (format == null)
            {
                return TextFormatFlags.Default;
            }

            TextFormatFlags flags = TextFormatFlags.Default;
            // HotkeyPrefix.Show adds no flag, so ampersand handling stays at TextRenderer's
            // default.
            switch (format.HotkeyPrefix)
            {
                case System.Drawing.Text.HotkeyPrefix.None:
                    flags |= TextFormatFlags.NoPrefix;
                    break;
                case System.Drawing.Text.HotkeyPrefix.Hide:
                    flags |= TextFormatFlags.HidePrefix;
                    break;
            }

            StringFormatFlags sff = format.FormatFlags;
            if ((sff & StringFormatFlags.DirectionRightToLeft) == StringFormatFlags.DirectionRightToLeft)
            {
                flags |= TextFormatFlags.RightToLeft;
            }
            if ((sff & StringFormatFlags.NoWrap) == StringFormatFlags.NoWrap)
            {
                flags |= TextFormatFlags.SingleLine;
            }
            if ((sff & StringFormatFlags.NoClip) == StringFormatFlags.NoClip)
            {
                flags |= TextFormatFlags.NoClipping;
            }


            switch (format.LineAlignment)
            {
                // Near adds nothing because Default already places text at the top and left.
                case StringAlignment.Near:
                    break;
                case StringAlignment.Center:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;
                case StringAlignment.Far:
                    flags |= TextFormatFlags.Bottom;
                    break;
            }

            switch (format.Alignment)
            {
                case StringAlignment.Near:
                    break;
                case StringAlignment.Center:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
                case StringAlignment.Far:
                    flags |= TextFormatFlags.Right;
                    break;
            }


            // Word trimming becomes WordBreak, so the text wraps at word boundaries; None and
            // Character add no flag.
            switch (format.Trimming)
            {
                case StringTrimming.Word:
                    flags |= TextFormatFlags.WordBreak;
                    break;
                case StringTrimming.EllipsisWord:
                    flags |= TextFormatFlags.WordEllipsis;
                    break;
                case StringTrimming.EllipsisPath:
                    flags |= TextFormatFlags.PathEllipsis;
                    break;
                case StringTrimming.EllipsisCharacter:
                    flags |= TextFormatFlags.EndEllipsis;
                    break;
            }
            return flags;
        }

        public static void DrawText(Graphics g, string text, Font font, SolidBrush brush, float x, float y)
        {
            // The casts truncate toward zero, so x = 10.7 draws at 10 and y = -0.5 at 0.
            TextRenderer.DrawText(g, text, font, new Point((int)x, (int)y), brush.Color);
        }

        public static void DrawText(Graphics g, string text, Font font, SolidBrush brush, ref RectangleF rect, StringFormat format)
        {
            // Each float field is truncated on its own, so RectangleF(0.6, 0, 10.9, 5) becomes
            // Rectangle(0, 0, 10, 5), which can shrink the area by almost a pixel.
            TextRenderer.DrawText(g, text, font, new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
                brush.Color, ToFormatFlags(format));
        }

        public static void DrawText(Graphics g, string text, Font font, SolidBrush brush, ref Rectangle rect, StringFormat format)
        {
            TextRenderer.DrawText(g, text, font, rect, brush.Color, ToFormatFlags(format));
        }

        public static SizeF MeasureText(Graphics g, string text, Font font)
        {
            // The integer Size is widened to SizeF, so the result never has fractional parts.
            return TextRenderer.MeasureText(g, text, font);
        }
    }
}
