/*
 * Paints button faces onto a GDI+ Graphics in several looks: flat, flat rounded, framed, square 3D
 * bevel and rounded 3D bevel. It also provides the GDI helpers those looks use for rounded
 * rectangles, corner erasing and rectangle fills, plus a word-wrapping helper. Each Draw_ method
 * follows the same order: clamp the rounding radius to half the width and height, work out a focus
 * rectangle, paint the background, draw the focus rectangle, draw the corner alt text, then draw
 * the content. Work done through an HDC from GetHdc is released in a finally block before any
 * further GDI+ drawing on the same Graphics. All methods share the static StringFormat fields,
 * whose alignments are set once in the static constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Support
{
    static class ButtonRenderer
    {
        /// <summary>
        /// Passed as the third argument to Utilities.GetBColorBetween whenever the alt-text colour
        /// is computed from the face colour and the text brightness.
        /// </summary>
        private const float AltColorDeviation = 0.15f;
        /// <summary>
        /// Extra pixels added to the rounding-based inset of the alt-text rectangle. The rectangle
        /// moves down by this amount and its right edge moves left by it.
        /// </summary>
        private const int AltTextOffset = 1;

        #region Members
        /// <summary>
        /// These formats are shared static instances, so a change made to one of them affects every
        /// later draw call that uses it.
        /// </summary>
        public static StringFormat s_stringFormatCenter = new StringFormat();
        public static StringFormat s_stringFormatTopLeft = new StringFormat();
        public static StringFormat s_stringFormatTop = new StringFormat();
        public static StringFormat s_stringFormatTopRight = new StringFormat();
        public static StringFormat s_stringFormatBottom = new StringFormat();
        public static StringFormat s_stringFormatLeft = new StringFormat();
        public static StringFormat s_stringFormatRight = new StringFormat();
        public static StringFormat s_altstringFormat = new StringFormat();
        #endregion

        /// <summary>
        /// Alignment sets the horizontal position and LineAlignment the vertical one. Near means
        /// left or top and Far means right or bottom, so each field's name matches its pair of
        /// settings.
        /// </summary>
        static ButtonRenderer()
        {
            s_stringFormatCenter.Alignment = StringAlignment.Center;
            s_stringFormatCenter.LineAlignment = StringAlignment.Center;
            s_stringFormatTop.Alignment = StringAlignment.Center;
            s_stringFormatTop.LineAlignment = StringAlignment.Near;
            s_stringFormatTopLeft.Alignment = StringAlignment.Near;
            s_stringFormatTopLeft.LineAlignment = StringAlignment.Near;
            s_stringFormatTopRight.Alignment = StringAlignment.Far;
            s_stringFormatTopRight.LineAlignment = StringAlignment.Near;
            s_stringFormatBottom.Alignment = StringAlignment.Center;
            s_stringFormatBottom.LineAlignment = StringAlignment.Far;
            s_stringFormatLeft.Alignment = StringAlignment.Near;
            s_stringFormatLeft.LineAlignment = StringAlignment.Center;
            s_stringFormatRight.Alignment = StringAlignment.Far;
            s_stringFormatRight.LineAlignment = StringAlignment.Center;
            // Far/Near places the alt text in the top-right corner of whatever rectangle it is
            // given.
            s_altstringFormat.Alignment = StringAlignment.Far;
            s_altstringFormat.LineAlignment = StringAlignment.Near;
        }

        /// <returns>GraphicsPath of specified rounded rectangle</returns>
        private static GraphicsPath GetRoundRectPath(RectangleF rect, float rad)
        {
            // Right and bottom are pulled in by one pixel so the outlined path stays inside the
            // rectangle's pixels. d is the corner diameter. The four 90-degree arcs run clockwise
            // from the top-left corner, and GraphicsPath joins them with straight edges. For
            // example, rect (0,0,100,40) with rad 10 gives d=20 and arc boxes at (0,0), (79,0),
            // (79,19) and (0,19). The caller owns the returned path and must dispose it.
            float x = rect.X, y = rect.Y, right = rect.Right - 1, bottom = rect.Bottom - 1, d = rad * 2;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(right - d, y, d, d, 270, 90);
            path.AddArc(right - d, bottom - d, d, d, 0, 90);
            path.AddArc(x, bottom - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        #region Win8
        /// <summary>
        /// The background is drawn through GDI via Draw_RoundRect. Color.Empty has alpha 0, so that
        /// call draws no border. The focus rectangle goes onto the same HDC. The text is drawn with
        /// GDI+ only after ReleaseHdc, because drawing on the Graphics while its HDC is held is not
        /// allowed.
        /// </summary>
        public static void Draw_Win8_Rounded(Graphics g, Rectangle rect,
            ButtonContent content, string altText,
            Color faceColor, Color textColor, Font font, Font altFont,
            int roundingRadius, bool pressed, bool focused)
        {
            int rounding = roundingRadius;
            // Integer division clamps the radius to half of each side. For example, a 30x20 rect
            // with radius 15 keeps 15 after the width check and drops to 10 after the height
            // check.
            if (rounding > rect.Width/2) rounding = rect.Width/2;
            if (rounding > rect.Height/2) rounding = rect.Height/2;
            // 0.2929 is about 1 - 1/sqrt(2), the distance along each axis from a corner to the
            // 45-degree point of its arc. Insetting by that amount plus 2 keeps the focus
            // rectangle inside the rounded shape. For example, rounding 10 gives 2 + 2 = 4.
            int rectOffset = 2 + (int)(rounding * 0.2929f);
            // The RECT is built from left, top, right and bottom. It is also reused, shrunk by one
            // pixel, as the area for the label.
            Win32.RECT rcFocus = new Win32.RECT(rect.X+rectOffset, rect.Y+rectOffset, rect.Right - rectOffset, rect.Bottom - rectOffset);

            // One brush is reused for both text passes, and only its Color is changed between
            // them.
            using (SolidBrush brush = new SolidBrush(faceColor))
            {
                IntPtr hdc = g.GetHdc();
                try
                {
                    // background
                    Draw_RoundRect(hdc, rect, Color.Empty, faceColor, rounding);
                    // focus
                    if (focused)
                        Win32.DrawFocusRect(hdc, ref rcFocus);
                }
                finally
                {
                    // The handle is cleared after release so it cannot be released a second time.
                    if (hdc != IntPtr.Zero)
                    {
                        g.ReleaseHdc(hdc);
                        hdc = IntPtr.Zero;
                    }
                }

                // draw altText
                if (!string.IsNullOrEmpty(altText))
                {
                    Rectangle altTextRect = rect;
                    // The alt-text rectangle moves down and its right edge moves left by 0.6 of
                    // the rounding plus AltTextOffset, so the top-right-aligned text clears the
                    // rounded corner. For example, rounding 10 moves Y down by 7 and cuts 7 from
                    // the width.
                    altTextRect.Y += (int)(0.6 * rounding) + AltTextOffset;
                    altTextRect.Width -= (int)(0.6 * rounding) + AltTextOffset;
                    // The alt-text colour is derived from the face colour and the brightness of
                    // the label colour, so it differs from the label text.
                    brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
                    TextRenderHelper.DrawText(g, altText, altFont, brush, ref altTextRect, s_altstringFormat);
                }

                // draw label
                if (content != null && !content.IsEmpty)
                {
                    // The label area lies one pixel inside the focus rectangle on every side, so
                    // the content never covers the dotted focus line.
                    Rectangle textRect = new Rectangle(rcFocus.X + 1, rcFocus.Y + 1, rcFocus.Width - 2, rcFocus.Height - 2);
                    brush.Color = textColor;
                    content.Draw(g, textRect, brush, font);
                }
            }
        }


        /// <summary>
        /// Draws entirely with GDI+ using anti-aliasing. The face is filled and then outlined with
        /// frameColor, as a rounded path when the clamped radius is positive and as a plain
        /// rectangle otherwise. Only the focus rectangle goes through a temporary HDC.
        /// </summary>
        public static void Draw_Win8Framed(Graphics g, Rectangle rect, 
            ButtonContent content, string altText, 
            Color faceColor, Color textColor, Color frameColor,
            Font font, Font altFont, 
            int roundingRadius, bool pressed, bool focused)
        {
            // Empty or negative sizes return before the smoothing mode is changed, so there is
            // nothing to restore.
            if (rect.Width <= 0 || rect.Height <= 0) return;
            // The caller's smoothing mode is saved here and restored in the finally block whatever
            // happens during drawing.
            SmoothingMode prevSmoothingMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {                
                float rounding = roundingRadius;
                // The comparison uses integer division even though rounding is a float. An odd
                // width of 25 therefore caps the radius at 12, not 12.5.
                if (rounding > rect.Width / 2) rounding = rect.Width / 2;
                if (rounding > rect.Height / 2) rounding = rect.Height / 2;
                // A null resource in a using statement is allowed and is simply not disposed. Zero
                // rounding therefore takes the rectangle branch below.
                using (GraphicsPath pathRound = rounding > 0 ? GetRoundRectPath(rect, rounding) : null)
                {
                    int rectOffset = 2 + (int)(rounding * 0.2929f);
                    Win32.RECT rcFocus = new Win32.RECT(rect.X+rectOffset, rect.Y+rectOffset, rect.Right - rectOffset, rect.Bottom - rectOffset);

                    using (SolidBrush brush = new SolidBrush(faceColor))
                        using (Pen pen = new Pen(frameColor))
                        {
                            // background
                            if (pathRound != null)
                            {
                                g.FillPath(brush, pathRound);
                                g.DrawPath(pen, pathRound);
                            }
                            else
                            {
                                g.FillRectangle(brush, rect);
                                // A GDI+ outline of width w covers w+1 pixels, so width and height
                                // are reduced by one to keep the frame inside rect.
                                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                            }
                            // focus
                            if (focused)
                            {
                                // An HDC is taken only when a focus rectangle is needed. Nothing
                                // is drawn through g until it is released.
                                IntPtr hdc = g.GetHdc();
                                try
                                {
                                    Win32.DrawFocusRect(hdc, ref rcFocus);
                                }
                                finally
                                {
                                    if (hdc != IntPtr.Zero)
                                    {
                                        g.ReleaseHdc(hdc);
                                        hdc = IntPtr.Zero;
                                    }
                                }
                            }

                            // draw altText
                            if (!string.IsNullOrEmpty(altText))
                            {
                                Rectangle altTextRect = rect;
                                // Here rounding is a float, and the (int) cast truncates the 0.6
                                // product the same way the integer overloads do.
                                altTextRect.Y += (int)(0.6 * rounding) + AltTextOffset;
                                altTextRect.Width -= (int)(0.6 * rounding) + AltTextOffset;
                                brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
                                TextRenderHelper.DrawText(g, altText, altFont, brush, ref altTextRect, s_altstringFormat);
                            }

                            // draw label
                            if (content != null && !content.IsEmpty)
                            {
                                Rectangle textRect = new Rectangle(rcFocus.X + 1, rcFocus.Y + 1, rcFocus.Width - 2, rcFocus.Height - 2);
                                brush.Color = textColor;
                                content.Draw(g, textRect, brush, font);
                            }
                        }
                }
            }
            finally
            {
                g.SmoothingMode = prevSmoothingMode;
            }
        }        
        
        /// <summary>
        /// The square flat variant has no rounding math. The focus inset is a fixed 4 pixels, the
        /// alt text is inset by 1 pixel, and the content gets the whole rect.
        /// </summary>
        public static void Draw_Win8(Graphics g, Rectangle rect,
            ButtonContent content, string altText,
            Color faceColor, Color textColor, Font font, Font altFont,
            bool pressed, bool focused)
        {
            using (SolidBrush brush = new SolidBrush(faceColor))
            {
                // background
                g.FillRectangle(brush, rect);
                // focus
                if (focused)
                {
                    IntPtr hdc = g.GetHdc();
                    try
                    {
                        const int rectOffset = 4;
                        // A 4-pixel inset on every side. For example, rect (0,0,80,30) gives focus
                        // bounds (4,4)-(76,26).
                        Win32.RECT rcFocus = new Win32.RECT(rect.X+rectOffset, rect.Y+rectOffset, rect.Right - rectOffset, rect.Bottom - rectOffset);
                        Win32.DrawFocusRect(hdc, ref rcFocus);
                    }
                    finally
                    {
                        if (hdc != IntPtr.Zero)
                        {
                            g.ReleaseHdc(hdc);
                            hdc = IntPtr.Zero;
                        }
                    }
                }

                // draw altText
                if (!string.IsNullOrEmpty(altText))
                {
                    Rectangle altTextRect = rect;
                    altTextRect.Y += 1;
                    altTextRect.Width -= 1;
                    brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
                    TextRenderHelper.DrawText(g, altText, altFont, brush, ref altTextRect, s_altstringFormat);
                }

                // draw label
                if (content != null && !content.IsEmpty)
                {
                    brush.Color = textColor;
                    // Unlike the rounded variants, the content is laid out over the full button
                    // rectangle.
                    content.Draw(g, rect, brush, font);
                }
            }
        }
        #endregion

        #region Win7, Win81
        /// <summary>
        /// Draws a bevelled rectangular frame thickness pixels deep with the caller's pen. The
        /// pen's colour is changed while drawing and is left set to the final bottom/right shade
        /// when the method returns.
        /// </summary>
        public static void Draw_3DFrame(Graphics g, Rectangle r, Pen pen,
            float lighter, float darker,
            bool pressed, int thickness)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            Color penColor = pen.Color;
            // x2 and y2 are inclusive last-pixel coordinates. The loop moves them inward as the
            // rings shrink.
            int x2 = r.Right - 1, y2 = r.Bottom - 1;

            // The outermost top and left lines use the pen's original colour.
            g.DrawLine(pen, r.X, r.Y, x2, r.Y);
            g.DrawLine(pen, r.X, r.Y, r.X, y2);

            // Each inner ring moves one pixel further in. For thickness 3, step is 2, so val is
            // 0.5 on ring 1 and 1 on ring 2. Top and left get val times lighter, or a negated
            // darker when pressed. Bottom and right get (1-val) times the opposite amount, so the
            // last ring's bottom and right use amount 0.
            if (thickness > 1)
            {
                int topY = r.Y + 1, leftX = r.X + 1;

                y2--;
                x2--;

                float step = thickness - 1;
                // The loop also stops early once the shrinking rectangle collapses, so a thick
                // frame on a small rect stays inside the rect.
                for (int i = 1; i < thickness && topY <= y2 && leftX <= x2; i++)
                {
                    float val = i / step;

                    pen.Color = Utilities.GetLighterColor(val * (pressed ? -darker : lighter), penColor);
                    if (topY <= y2)
                    {
                        g.DrawLine(pen, leftX, topY, x2, topY);
                        // topY advances after the top row, so the left column starts just below it
                        // and the two do not share a pixel.
                        topY++;
                    }
                    if (leftX <= x2)
                    {
                        g.DrawLine(pen, leftX, topY, leftX, y2);
                        leftX++;
                    }

                    pen.Color = Utilities.GetLighterColor((1 - val) * (pressed ? lighter : -darker), penColor);
                    if (topY <= y2)
                    {
                        g.DrawLine(pen, leftX, y2, x2, y2);
                        // The bottom row is drawn before the right column and y2 moves up
                        // afterwards, so the right column stops above the row just drawn.
                        y2--;
                    }
                    if (leftX <= x2)
                    {
                        g.DrawLine(pen, x2, topY, x2, y2);
                        x2--;
                    }
                }
            }

            // The outermost bottom and right lines come last: lighter when pressed, darker
            // otherwise. They start one pixel in from the left and top, which leaves those corner
            // pixels in the original colour.
            pen.Color = pressed ? Utilities.GetLighterColor(lighter, penColor) : Utilities.GetDarkerColor(darker, penColor);
            g.DrawLine(pen, r.X + 1, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            g.DrawLine(pen, r.Right - 1, r.Y + 1, r.Right - 1, r.Bottom - 1);
        }

        /// <summary>
        /// A square classic 3D button. When pressed, the content and focus move one pixel right and
        /// down. The order is fill, alt text, label, border lines, and then the focus rectangle
        /// through an HDC, so the dotted focus line ends up on top.
        /// </summary>
        public static void Draw_3DEdge(Graphics g, Rectangle rect,
            ButtonContent content, string altText,
            Color faceColor, Color textColor, Font font, Font altFont,
            bool pressed, bool focused, bool slim)
        {
            const int borderSize = 1;
            Color darkBorder = Utilities.GetDarkerColor(0.5f, faceColor);
            // (int)(1 + 0.9f) truncates to 1, so a pressed button shifts by exactly one pixel.
            int offset = pressed ? (int)(borderSize + 0.9f) : 0;
            int rectOffset = 4;
            // The offset is added to all four edges, so the focus rectangle moves rather than
            // shrinks when pressed.
            Win32.RECT rcFocus = new Win32.RECT(rect.X+rectOffset+offset, rect.Y+rectOffset+offset, rect.Right - rectOffset+offset, rect.Bottom - rectOffset+offset);

            using (SolidBrush brush = new SolidBrush(faceColor))
            {
                // innerRect sits inside the one-pixel outer border and the one-pixel inner bevel:
                // 2 pixels in on each side, 4 pixels narrower and shorter, plus the press offset.
                int borderSize2 = borderSize + borderSize;
                Rectangle innerRect = rect;
                innerRect.X += borderSize2 + offset;
                innerRect.Y += borderSize2 + offset;
                innerRect.Width -= 2 * borderSize2;
                innerRect.Height -= 2 * borderSize2;

                // background
                g.FillRectangle(brush, rect);

                // draw altText
                if (!string.IsNullOrEmpty(altText))
                {
                    // The alt text uses the inner rectangle so it stays clear of the two-pixel
                    // border.
                    Rectangle altTextRect = innerRect;
                    altTextRect.Y += 1;
                    altTextRect.Width -= 1;
                    brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
                    TextRenderHelper.DrawText(g, altText, altFont, brush, ref altTextRect, s_altstringFormat);
                }

                // draw label
                if (content != null && !content.IsEmpty)
                {
                    Rectangle textRect = new Rectangle(rcFocus.X + 1, rcFocus.Y + 1, rcFocus.Width - 2, rcFocus.Height - 2);
                    brush.Color = textColor;
                    content.Draw(g, textRect, brush, font);
                }

                using (Pen borderPen = new Pen(darkBorder, borderSize))
                {
                    // Shrinking by the pen width makes Right and Bottom the last pixel inside
                    // rect, because DrawLine includes both end points.
                    Rectangle borderRect = rect;
                    borderRect.Width -= borderSize;
                    borderRect.Height -= borderSize;

                    // border top&left
                    g.DrawLine(borderPen, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Y);
                    g.DrawLine(borderPen, borderRect.X, borderRect.Y, borderRect.X, borderRect.Bottom);

                    // Slim buttons skip the inner bevel and keep a single one-pixel border ring.
                    if (!slim)
                    {
                        // inner border top&left
                        borderPen.Color = !pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor);
                        // The inner highlight stops at Right-2 and Bottom-2, which leaves room for
                        // the inner shadow lines drawn next.
                        g.DrawLine(borderPen, borderRect.X + borderSize, borderRect.Y + borderSize, borderRect.Right - borderSize2, borderRect.Y + borderSize);
                        g.DrawLine(borderPen, borderRect.X + borderSize, borderRect.Y + borderSize, borderRect.X + borderSize, borderRect.Bottom - borderSize2);

                        // inner border bottom&right
                        borderPen.Color = darkBorder;
                        g.DrawLine(borderPen, borderRect.X + borderSize, borderRect.Bottom - borderSize, borderRect.Right - borderSize, borderRect.Bottom - borderSize);
                        g.DrawLine(borderPen, borderRect.Right - borderSize, borderRect.Y + borderSize, borderRect.Right - borderSize, borderRect.Bottom - borderSize);
                    }

                    // border bottom&right
                    borderPen.Color = pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor);
                    // The outer bottom and right lines come last, so their pressed or unpressed
                    // shade wins where they meet the other lines.
                    g.DrawLine(borderPen, borderRect.X + borderSize, borderRect.Bottom, borderRect.Right, borderRect.Bottom);
                    g.DrawLine(borderPen, borderRect.Right, borderRect.Y + borderSize, borderRect.Right, borderRect.Bottom);
                }
            }

            // focus            
            if (focused)
            {
                // Focus is drawn after every GDI+ call of this method, because g cannot be used
                // while its HDC is held.
                IntPtr hdc = g.GetHdc();
                try
                {
                    Win32.DrawFocusRect(hdc, ref rcFocus);
                }
                finally
                {
                    if (hdc != IntPtr.Zero)
                    {
                        g.ReleaseHdc(hdc);
                        hdc = IntPtr.Zero;
                    }
                }
            }
        }
        #endregion

        #region Win7
        /// <summary>
        /// Fills only the parts of rect outside the rounded shape with color, using the DC
        /// background colour. When the clamped radius reaches half of either side, whole bands are
        /// filled instead of corner squares. For example, a 100x20 rect at the origin with radius 8
        /// hits neither limit and fills four 9x9 squares at (0,0), (91,0), (91,11) and (0,11).
        /// </summary>
        public static void EraseRoundedBackground(IntPtr hdc, Rectangle rect, int roundingRadius, Color color)
        {
            bool flatX = false, flatY = false;

            int radius = roundingRadius;
            // This check uses >= where the drawing methods use >, so a radius exactly equal to
            // half a side already counts as flat.
            if (radius >= rect.Width / 2) { radius = rect.Width / 2; flatX = true; }
            if (radius >= rect.Height / 2) { radius = rect.Height / 2; flatY = true; }

            // The background colour is set once here and each FillRect below is passed null so it
            // uses this colour. The previous colour is restored at the end.
            uint prevColor = Win32.SetBkColor(hdc, Win32.Color2COLORREF(color));

            if (flatX)
            {
                if (flatY)
                {
                    // Radius limits on both axes mean the whole rectangle is filled.
                    FillRect(hdc, null, ref rect);
                }
                else
                {
                    // Radius limit on width only: a top band and a bottom band, each full width
                    // and roundingRadius+1 tall.
                    Rectangle tmp = new Rectangle(rect.Left, rect.Top, rect.Width, roundingRadius + 1);
                    FillRect(hdc, null, ref tmp);
                    tmp.Y = rect.Bottom - roundingRadius - 1;
                    FillRect(hdc, null, ref tmp);
                }
            }
            else
            {
                if (flatY)
                {
                    // Radius limit on height only: a left band and a right band, each full height
                    // and roundingRadius+1 wide.
                    Rectangle tmp = new Rectangle(rect.Left, rect.Top, roundingRadius + 1, rect.Height);
                    FillRect(hdc, null, ref tmp);
                    tmp.X = rect.Right - roundingRadius - 1;
                    FillRect(hdc, null, ref tmp);
                }
                else
                {
                    // One square is reused for all four corners by moving it: top-left, top-right,
                    // bottom-right, then bottom-left.
                    Rectangle tmp = new Rectangle(rect.X, rect.Y, roundingRadius + 1, roundingRadius + 1);
                    FillRect(hdc, null, ref tmp);
                    tmp.X = rect.Right - roundingRadius - 1;
                    FillRect(hdc, null, ref tmp);
                    tmp.Y = rect.Bottom - roundingRadius - 1;
                    FillRect(hdc, null, ref tmp);
                    tmp.X = rect.X;
                    FillRect(hdc, null, ref tmp);
                }
            }
            Win32.SetBkColor(hdc, prevColor);
        }

        /// <summary>
        /// Fills rect with the DC background colour by calling ExtTextOut with ETO_OPAQUE and no
        /// text. A null colour uses whatever background colour is already set on the DC. Otherwise
        /// the colour is set and then restored, so the DC is left as it was. rect is passed by ref
        /// but is not changed.
        /// </summary>
        public static void FillRect(IntPtr hdc, Color? color, ref Rectangle rect)
        {
            if (rect.IsEmpty) return;

            uint prevColor = 0;
            if (color != null)
                prevColor = Win32.SetBkColor(hdc, Win32.Color2COLORREF(color.Value));
            Win32.RECT rcErase = new Win32.RECT(rect);
            Win32.ExtTextOut(hdc, 0, 0, Win32.ETO_OPAQUE, ref rcErase, null, 0, null);
            if (color != null)
                Win32.SetBkColor(hdc, prevColor);
        }

        /// <summary>
        /// A rounded 3D button drawn with GDI. A single RoundRect fills the face and draws a dark
        /// border. Two clip regions then split the bevel: the highlight pen is drawn clipped to the
        /// top-left portion, and the shadow passes are drawn clipped to the same region shifted
        /// down and right by outline. The saved clip is restored before the HDC is released, and
        /// only then is the text drawn with GDI+.
        /// </summary>
        public static void Draw_3DEdge_Rounded(Graphics g, Rectangle rect, 
            ButtonContent content, string altText, Color faceColor, Color textColor,
            Font font, Font altFont, int roundingRadius, bool pressed, bool focused)
        {
            int rounding = roundingRadius;
            if (rounding > rect.Width / 2) rounding = rect.Width / 2;
            if (rounding > rect.Height / 2) rounding = rect.Height / 2;
            const int borderSize = 1;
            const int baseOutlineSize = 1;
            // A pressed button shifts the focus rectangle, alt text and full-extent label by one
            // pixel right and down.
            int offset = pressed ? (int)(borderSize + 0.9f) : 0;

            Rectangle emptyFillRect = rect;
            IntPtr hdc = g.GetHdc();
            Color darkBorder = Utilities.GetDarkerColor(0.5f, faceColor);
            // The same 1 - 1/sqrt(2) corner inset as the flat variants, but with a base of 3. For
            // example, rounding 10 gives 3 + 2 = 5.
            int rectOffset = 3 + (int)(rounding * 0.2929f);
            Win32.RECT rcFocus = new Win32.RECT(emptyFillRect.X+rectOffset+offset, emptyFillRect.Y+rectOffset+offset, emptyFillRect.Right - rectOffset+offset, emptyFillRect.Bottom - rectOffset+offset);
            try
            {
                // outline width
                int outline = (rounding - 1) / 2;
                // For example, rounding 9 gives an outline of 4, while rounding 3 gives 1, which
                // is raised to the minimum of 2.
                if (outline < 2 * baseOutlineSize) outline = 2 * baseOutlineSize;

                Win32.SelectObject(hdc, Win32.GetStockObject(Win32.StockObjects.DC_PEN));

                using (Win32.SolidBrush brush = new Win32.SolidBrush(faceColor))
                using (Win32.SelectGdiObject fills = new Win32.SelectGdiObject(hdc, brush.Handle))
                using (Win32.Pen back = new Win32.Pen(0, borderSize, darkBorder))
                using (Win32.SelectGdiObject borders = new Win32.SelectGdiObject(hdc, back.Handle))
                {
                    // background - fill+border
                    Win32.RoundRect(hdc, emptyFillRect.X, emptyFillRect.Y, emptyFillRect.Right, emptyFillRect.Bottom, 2*rounding, 2*rounding);

                    // GetClipRgn returns 1 and copies the DC's clip into rgnOutline when one
                    // exists. When there is none, the handle is moved to prevOutlineRgn and
                    // rgnOutline becomes zero, which later means the clip is simply removed.
                    IntPtr prevOutlineRgn = IntPtr.Zero, rgnOutline = Win32.CreateRectRgn(emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);
                    if (Win32.GetClipRgn(hdc, rgnOutline) <= 0)
                    {
                        prevOutlineRgn = rgnOutline;
                        rgnOutline = IntPtr.Zero;
                    }

                    // Limits drawing to all of the button except a strip outline pixels wide along
                    // the right and bottom.
                    Win32.IntersectClipRect(hdc, emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);
                    if (prevOutlineRgn == IntPtr.Zero)
                        prevOutlineRgn = Win32.CreateRectRgn(emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);

                    // Copies the clip just set into prevOutlineRgn so it can be shifted for the
                    // second pass.
                    Win32.GetClipRgn(hdc, prevOutlineRgn);
                    // 3d
                    Rectangle borderRect = emptyFillRect;
                    borderRect.X += baseOutlineSize;
                    borderRect.Y += baseOutlineSize;
                    int shift = 2 * baseOutlineSize;
                    borderRect.Width -= shift;
                    borderRect.Height -= shift;

                    // The inner outline is one pixel in from each edge, with a radius one smaller
                    // so its corners follow the outer curve.
                    int roundOffset = rounding - baseOutlineSize;

                    // Without a fill brush, the following RoundRect calls only stroke and leave
                    // the face already painted untouched.
                    Win32.SelectObject(hdc, Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));

                    using (Win32.Pen upperOutlinePen = new Win32.Pen(0, borderSize, !pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor)))
                    using (Win32.Pen downOutlinePen = new Win32.Pen(0, borderSize, !pressed ? Utilities.GetDarkerColor(0.7f, faceColor) : Utilities.GetLighterColor(0.5f, faceColor)))
                    {
                        // bottom outline
                        Win32.SelectObject(hdc, upperOutlinePen.Handle);
                        // Clipped to the top-left portion, this pass paints the highlight only on
                        // the inner top and left edges.
                        Win32.RoundRect(hdc, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                        // Moving the clip by outline in both directions keeps the right and bottom
                        // and cuts off a strip along the top and left.
                        Win32.OffsetRgn(prevOutlineRgn, outline, outline);
                        Win32.SelectClipRgn(hdc, prevOutlineRgn);
                        if (!pressed)   // top outline
                        {
                            Win32.SelectObject(hdc, back.Handle);
                            // Unpressed: the inner bottom and right edges are redrawn in the dark
                            // border colour over the highlight. The down pen, which is darker when
                            // unpressed, is then selected for the outer border.
                            Win32.RoundRect(hdc, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                            Win32.SelectObject(hdc, downOutlinePen.Handle);
                        }
                        else// top outline
                        {
                            // In this branch pressed is true, so this pen always takes the 0.7
                            // darker shade.
                            using (Win32.Pen backOutlinePen = new Win32.Pen(0, borderSize, !pressed ? faceColor : Utilities.GetDarkerColor(0.7f, faceColor)))
                            {
                                Win32.SelectObject(hdc, backOutlinePen.Handle);
                                Win32.RoundRect(hdc, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                                Win32.SelectObject(hdc, downOutlinePen.Handle);
                            }
                        }
                        // border
                        Win32.RoundRect(hdc, emptyFillRect.X, emptyFillRect.Y, emptyFillRect.Right, emptyFillRect.Bottom, 2 * rounding, 2 * rounding);
                        Win32.SelectObject(hdc, back.Handle);
                    }

                    // cleanup
                    if (rgnOutline != IntPtr.Zero)
                    {
                        // SelectClipRgn applies a copy of the region, so the saved handle can be
                        // deleted straight after.
                        Win32.SelectClipRgn(hdc, rgnOutline);
                        Win32.DeleteObject(rgnOutline);
                    }
                    else
                        Win32.SelectClipRgn(hdc, IntPtr.Zero);
                    if (prevOutlineRgn != IntPtr.Zero)
                        Win32.DeleteObject(prevOutlineRgn);
                }

                // The focus rectangle is drawn on the same HDC before it is released in the
                // finally block.
                if (focused)
                    Win32.DrawFocusRect(hdc, ref rcFocus);
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                    g.ReleaseHdc(hdc);
            }

            using (SolidBrush brush = new SolidBrush(textColor))
            {
                // draw altText
                if (!string.IsNullOrEmpty(altText))
                {
                    Rectangle altTextRect = emptyFillRect;
                    // The alt-text rectangle is inset from the corner as in the flat variants and
                    // also moved by the press offset. Its width shrinks only by the inset, so its
                    // right edge shifts right by the offset.
                    altTextRect.Y += (int)(0.6 * rounding) + AltTextOffset + offset;
                    altTextRect.X += offset;
                    altTextRect.Width -= (int)(0.6 * rounding) + AltTextOffset;
                    brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
                    TextRenderHelper.DrawText(g, altText, altFont, brush, ref altTextRect, s_altstringFormat);
                    brush.Color = textColor;
                }                

                // draw label
                if (content != null && !content.IsEmpty)
                {
                    // Wrapped text is laid out in the narrower focus-based rectangle. Otherwise it
                    // only clears the two border rings.
                    if (content.WrapText)
                    {
                        // draw in one with the focus rectangle, i.e a bit narrower
                        Rectangle textRect = new Rectangle(rcFocus.X + 1, rcFocus.Y + 1, rcFocus.Width - 2, rcFocus.Height - 2);
                        brush.Color = textColor;
                        content.Draw(g, textRect, brush, font);
                    }
                    else
                    {
                        // draw it in full extents
                        Rectangle textRect = emptyFillRect;
                        // Two pixels: the outline ring plus the border line, trimmed from each
                        // side.
                        int outline = baseOutlineSize + borderSize;
                        textRect.X += outline + offset;
                        textRect.Y += outline + offset;
                        textRect.Width -= 2 * outline;
                        textRect.Height -= 2 * outline;

                        content.Draw(g, textRect, brush, font);
                    }
                }                
            }
        }

        /// <summary>
        /// Obtains an HDC, calls the HDC overload with the original radius, and releases the handle
        /// in finally. The overload applies the same clamping itself.
        /// </summary>
        public static void Draw_3DFrame_Rounded(Graphics g, Rectangle rect, 
            Color faceColor, Color frameColor, int roundingRadius, bool pressed)
        {
            int rounding = roundingRadius;
            if (rounding > rect.Width / 2) rounding = rect.Width / 2;
            if (rounding > rect.Height / 2) rounding = rect.Height / 2;
            IntPtr hdc = g.GetHdc();
            try
            {
                Draw_3DFrame_Rounded(hdc, rect, faceColor, frameColor, roundingRadius, pressed);
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                    g.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// A colour with alpha 0 means that part is not drawn: the stock null brush or null pen is
        /// selected instead. The previous brush and pen are selected back before the created
        /// objects are deleted, since a GDI object still selected into a DC cannot be deleted.
        /// </summary>
        public static void Draw_RoundRect(IntPtr hDC, Rectangle rect, 
            Color colorBorder, Color colorFill, int radius)
        {
            int rounding = radius;
            if (rounding > rect.Width / 2) rounding = rect.Width / 2;
            if (rounding > rect.Height / 2) rounding = rect.Height / 2;

            int x = rect.Right, y = rect.Bottom;
            IntPtr brush = IntPtr.Zero, pen = IntPtr.Zero;
            IntPtr prevBrush;
            if (colorFill.A != 0)
            {
                brush = Win32.CreateSolidBrush(Win32.Color2COLORREF(colorFill));
                prevBrush = Win32.SelectObject(hDC, brush);
            }
            else
                prevBrush = Win32.SelectObject(hDC, Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));
            IntPtr prevPen;
            if (colorBorder.A != 0)
            {
                pen = Win32.CreatePen(0, 1, Win32.Color2COLORREF(colorBorder));
                prevPen = Win32.SelectObject(hDC, pen);
            }
            else
            {
                prevPen = Win32.SelectObject(hDC, Win32.GetStockObject(Win32.StockObjects.NULL_PEN));
                // GDI leaves a shape drawn with a null pen one pixel short on the right and
                // bottom. Growing the far corner by one makes the fill cover the same area as a
                // bordered shape.
                x++; y++;
            }
            // RoundRect takes the corner ellipse's width and height, so the radius is doubled.
            Win32.RoundRect(hDC, rect.X, rect.Y, x, y, 2 * rounding, 2 * rounding);
            Win32.SelectObject(hDC, prevBrush);
            Win32.SelectObject(hDC, prevPen);
            if (brush != IntPtr.Zero)
                Win32.DeleteObject(brush);
            Win32.DeleteObject(pen);
        }
        /// <summary>
        /// GDI+ entry point: takes an HDC, calls the HDC overload with the original radius, and
        /// releases it in finally. The clamping is repeated inside that overload.
        /// </summary>
        public static void Draw_RoundRect(Graphics g, Rectangle rect,
            Color colorBorder, Color colorFill, int radius)
        {
            int rounding = radius;
            if (rounding > rect.Width / 2) rounding = rect.Width / 2;
            if (rounding > rect.Height / 2) rounding = rect.Height / 2;
            IntPtr hdc = g.GetHdc();
            try
            {
                Draw_RoundRect(hdc, rect, colorBorder, colorFill, radius);
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                    g.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Uses the same two-clip bevel as Draw_3DEdge_Rounded, with the shades taken from
        /// frameColor instead of the face. The face is filled only when faceColor is not fully
        /// transparent.
        /// </summary>
        public static void Draw_3DFrame_Rounded(IntPtr hDC, Rectangle rect, 
            Color faceColor, Color frameColor, int roundingRadius, bool pressed)
        {
            int rounding = roundingRadius;
            if (rounding > rect.Width / 2) rounding = rect.Width / 2;
            if (rounding > rect.Height / 2) rounding = rect.Height / 2;
            const int borderSize = 1;
            const int baseOutlineSize = 1;

            Rectangle emptyFillRect = rect;

            // outline width
            int outline = (rounding - 1) / 2;
            if (outline < 2 * baseOutlineSize) outline = 2 * baseOutlineSize;

            Win32.SelectObject(hDC, Win32.GetStockObject(Win32.StockObjects.DC_PEN));

            using (Win32.Pen border = new Win32.Pen(0, borderSize, frameColor))
            using (Win32.SelectGdiObject borders = new Win32.SelectGdiObject(hDC, border.Handle))
            {
                // background - fill+border
                IntPtr brushNull = Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH);
                Win32.SolidBrush brush = (faceColor.A != 0 ? new Win32.SolidBrush(faceColor) : null);
                // The brush is selected only for this first RoundRect. It is swapped back to the
                // null brush before being disposed, because a GDI object cannot be deleted while
                // it is selected.
                Win32.SelectObject(hDC, brush != null ? brush.Handle : brushNull);
                Win32.RoundRect(hDC, emptyFillRect.X, emptyFillRect.Y, emptyFillRect.Right, emptyFillRect.Bottom, 2 * rounding, 2 * rounding);
                if (brush != null)
                {
                    Win32.SelectObject(hDC, brushNull);
                    brush.Dispose();
                    brush = null;
                }

                IntPtr prevOutlineRgn = IntPtr.Zero, rgnOutline = Win32.CreateRectRgn(emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);
                // Same clip save as above: a positive return means an existing clip was copied and
                // must be restored. Otherwise the region handle is reused and the clip is cleared
                // at the end.
                if (Win32.GetClipRgn(hDC, rgnOutline) <= 0)
                {
                    prevOutlineRgn = rgnOutline;
                    rgnOutline = IntPtr.Zero;
                }

                Win32.IntersectClipRect(hDC, emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);
                if (prevOutlineRgn == IntPtr.Zero)
                    prevOutlineRgn = Win32.CreateRectRgn(emptyFillRect.Left, emptyFillRect.Top, emptyFillRect.Right - outline, emptyFillRect.Bottom - outline);

                Win32.GetClipRgn(hDC, prevOutlineRgn);

                // 3d
                Rectangle borderRect = emptyFillRect;
                borderRect.X += baseOutlineSize;
                borderRect.Y += baseOutlineSize;
                int shift = 2 * baseOutlineSize;
                borderRect.Width -= shift;
                borderRect.Height -= shift;

                int roundOffset = rounding - baseOutlineSize;

                Win32.SelectObject(hDC, brushNull);

                using (Win32.Pen upperOutlinePen = new Win32.Pen(0, borderSize, !pressed ? Utilities.GetLighterColor(0.5f, frameColor) : Utilities.GetDarkerColor(0.7f, frameColor)))
                using (Win32.Pen downOutlinePen = new Win32.Pen(0, borderSize, !pressed ? Utilities.GetDarkerColor(0.7f, frameColor) : Utilities.GetLighterColor(0.5f, frameColor)))
                {
                    // bottom outline
                    Win32.SelectObject(hDC, upperOutlinePen.Handle);
                    Win32.RoundRect(hDC, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                    // Shifts the top-left clip by outline so the next passes reach only the bottom
                    // and right edges.
                    Win32.OffsetRgn(prevOutlineRgn, outline, outline);
                    Win32.SelectClipRgn(hDC, prevOutlineRgn);
                    if (!pressed)
                    {   // top outline
                        Win32.SelectObject(hDC, border.Handle);
                        // Unpressed: the inner bottom and right edges are covered in frameColor
                        // itself before the darker down pen is selected for the outer stroke.
                        Win32.RoundRect(hDC, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                        Win32.SelectObject(hDC, downOutlinePen.Handle);
                    }
                    else
                    {   // top outline
                        using (Win32.Pen backOutlinePen = new Win32.Pen(0, borderSize, !pressed ? frameColor : Utilities.GetDarkerColor(0.7f, frameColor)))
                        {
                            Win32.SelectObject(hDC, backOutlinePen.Handle);
                            Win32.RoundRect(hDC, borderRect.X, borderRect.Y, borderRect.Right, borderRect.Bottom, 2 * roundOffset, 2 * roundOffset);
                            Win32.SelectObject(hDC, downOutlinePen.Handle);
                        }
                    }
                    // border
                    Win32.RoundRect(hDC, emptyFillRect.X, emptyFillRect.Y, emptyFillRect.Right, emptyFillRect.Bottom, 2 * rounding, 2 * rounding);
                    Win32.SelectObject(hDC, border.Handle);
                }
                // cleanup
                if (rgnOutline != IntPtr.Zero)
                {
                    // A copy of the saved clip is applied, then the saved handle is freed. If
                    // there was no clip to begin with, clipping is turned off.
                    Win32.SelectClipRgn(hDC, rgnOutline);
                    Win32.DeleteObject(rgnOutline);
                }
                else
                    Win32.SelectClipRgn(hDC, IntPtr.Zero);
                if (prevOutlineRgn != IntPtr.Zero)
                    Win32.DeleteObject(prevOutlineRgn);
            }
        }
        #endregion

        /// <summary>
        /// Returns s unchanged if it measures narrower than maxWidth. Otherwise it rebuilds the
        /// words joined by single spaces and turns the space before a word into a newline whenever
        /// the current line would exceed maxWidth. For example, "alpha beta gamma" where only
        /// "alpha beta" fits becomes "alpha beta\ngamma". height is measured on the returned text.
        /// </summary>
        public static string WrapString(string s, Graphics g, Font font, float maxWidth, out float height)
        {
            SizeF textSize = TextRenderHelper.MeasureText(g, s, font);
            if (textSize.Width < maxWidth)
            {
                height = textSize.Height;
                return s;
            }
            else
            {
                // Tabs are delimiters too, so they come back as spaces. Adjacent delimiters
                // produce empty words, which add extra spaces.
                string[] words = s.Split(s_WordDelim);

                // The first word starts the first line and is never broken, even if it alone is
                // wider than maxWidth.
                StringBuilder sb = new StringBuilder(words[0], s.Length + 3);
                int startingPos = 0;
                for (int i = 1; i < words.Length; i++)
                {
                    sb.Append(' ');
                    sb.Append(words[i]);
                    // Only the text from startingPos onward, which is the current line, is
                    // measured.
                    SizeF stringSize = TextRenderHelper.MeasureText(g, sb.ToString(startingPos, sb.Length - startingPos), font);
                    var curWidth = stringSize.Width;

                    if (curWidth > maxWidth)
                    {
                        // The new line starts at the word just appended. The character before it
                        // is the space added with that word, and it becomes the line break.
                        startingPos = sb.Length - words[i].Length;
                        sb[startingPos - 1] = '\n';
                    }
                }
                string result = sb.ToString();
                height = TextRenderHelper.MeasureText(g, result, font).Height;
                return result;
            }
        }

        /// <summary>
        /// Static field initializers run before the static constructor and before any method, so
        /// this array is ready even though it is declared after WrapString.
        /// </summary>
        private static char[] s_WordDelim = new char[] { ' ', '\t' };
    }
}
