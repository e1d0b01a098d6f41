/*
 * Draws control parts on a GDI device context taken from a Graphics object: solid fills, flat,
 * rounded and 3D frames, progress bars, slider thumbs and ticks, check marks and alpha-blended
 * bitmaps. Initialize must come first and Dismiss last. Between them _hDC holds the handle, and
 * Dismiss puts back any pen, brush, background color and mode recorded through the Select methods
 * before releasing it. Short-lived pens and brushes go on a small stack of temporary objects;
 * drawing methods note the stack pointer on entry and call ClearTmpObjects with it once those
 * objects are deselected. Solid fills are painted with ExtTextOut on a shared scratch RECT in the
 * background color, and a static, locked pool hands out POINT arrays for polygon drawing.
 */
using Jalvador.HMI.Support;
using System.Drawing;
using Win32 = Jalvador.HMI.Support.Win32;
using System.Windows.Forms;
using System.Collections.Generic;
using System;


namespace Jalvador.HMI.Controls.Rendering
{
    /// <summary>
    /// Keeps its DC state in plain instance fields with no locking; only the static point-buffer
    /// pool below is guarded by a lock.
    /// </summary>
    internal class PaintContext
    {
        /// <summary>
        /// Scratch rectangle passed by ref to ExtTextOut and FillRect by the fill helpers. Each
        /// helper sets the sides it needs right before each call, so its content between calls
        /// means nothing.
        /// </summary>
        private Win32.RECT _dcRect1 = new Win32.RECT();
        /// <summary>
        /// Capacity of _tmpObjStack. The create methods stop one short of it, so at most 11
        /// temporary objects are alive at once.
        /// </summary>
        const int MAX_TMP_OBJ_STACK = 12;
        /// <summary>
        /// Handles of temporary pens and brushes in creation order; slots at and above
        /// TmpStackPointer are zero or unused.
        /// </summary>
        private IntPtr[] _tmpObjStack = new IntPtr[MAX_TMP_OBJ_STACK];
        Graphics _g;
        /// <summary>
        /// Device context from _g.GetHdc(). It is non-zero only between Initialize and Dismiss, and
        /// it is the handle every GDI call here draws on.
        /// </summary>
        IntPtr _hDC;
        /// <summary>
        /// Number of live entries in _tmpObjStack, which is also the index of the next free slot.
        /// </summary>
        int TmpStackPointer = 0;
        /// <summary>
        /// A mutable struct held by value in a field, so its Set and Restore calls change this
        /// stored copy in place. It records the DC's original pen, brush, background color and
        /// background mode.
        /// </summary>
        RestoreState _restoreState;

        /// <summary>
        /// Selects pen into the DC and hands the previous pen to _restoreState. That pen is kept
        /// only if no pen is recorded yet, so after several calls Restore brings back the pen that
        /// was there first.
        /// </summary>
        public void SelectPen(IntPtr pen)
        {
            _restoreState.SetPen(Win32.SelectObject(_hDC, pen));
        }

        /// <summary>
        /// Same recording rule as SelectPen, applied to the brush.
        /// </summary>
        public void SelectBrush(IntPtr brush)
        {
            _restoreState.SetBrush(Win32.SelectObject(_hDC, brush));
        }

        /// <summary>
        /// Sets the background color and records the previous one once. dcFillRect and the frame
        /// helpers call Win32.SetBkColor directly, so their changes are not recorded.
        /// </summary>
        public void SelectBkColor(uint bkColor)
        {
            _restoreState.SetBkColor(Win32.SetBkColor(_hDC, bkColor));
        }

        /// <summary>
        /// Sets the background mode, recording the previous mode only if none is recorded yet.
        /// </summary>
        public void SelectBkMode(int bkMode)
        {
            _restoreState.SetBkMode(Win32.SetBkMode(_hDC, bkMode));
        }

        /// <summary>
        /// Takes the HDC of g and holds it until Dismiss calls ReleaseHdc; while it is held,
        /// drawing should go through GDI on _hDC rather than through g.
        /// </summary>
        public void Initialize(Graphics g)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g cannot be null");
            }
            _g = g;
            _hDC = g.GetHdc();
        }

        /// <summary>
        /// Calling this again only clears _g, because _hDC is zeroed after the first release.
        /// </summary>
        public void Dismiss()
        {
            if (_hDC != IntPtr.Zero)
            {
                // An except mask of 0 restores every recorded item, so the DC goes back with the
                // pen, brush and background settings it had before the first Select call.
                _restoreState.Restore(_hDC, 0);
                // Restore still needs the handle, so it runs before ReleaseHdc.
                _g.ReleaseHdc(_hDC);
                _hDC = IntPtr.Zero;
            }

            _g = null;
        }

        /// <summary>
        /// Throws when Initialize has not run or Dismiss has cleared _g. Only FillRect and
        /// dcFillRect call it; the other drawing methods use _hDC directly.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_g == null)
            {
                throw new Exception("PaintContext not initialized");
            }
        }

        /// <summary>
        /// Callers save this value before creating temporary objects and pass it to ClearTmpObjects
        /// afterwards, so only the objects they created get deleted.
        /// </summary>
        public int GetTmpStackPointer()
        {
            return TmpStackPointer;
        }

        /// <summary>
        /// Creates a GDI pen and pushes it on the temporary stack. When 11 objects are already
        /// live, it creates nothing and returns IntPtr.Zero. ClearTmpObjects deletes the pen, so it
        /// must be deselected before that call.
        /// </summary>
        public IntPtr CreateTmpPen(Win32.PenStyle style, int width, Color color)
        {
            IntPtr hPen;
            // The limit is MAX_TMP_OBJ_STACK - 1, so slot 11 is never filled: with TmpStackPointer
            // at 11 the call returns IntPtr.Zero.
            if (TmpStackPointer >= MAX_TMP_OBJ_STACK - 1)
            {
                // ignore
                return IntPtr.Zero;
            }
            hPen = Win32.CreatePen((int)style, width, Win32.Color2COLORREF(color));
            _tmpObjStack[TmpStackPointer++] = hPen;
            return hPen;
        }

        /// <summary>
        /// Solid-brush counterpart of CreateTmpPen, with the same capacity limit and the same
        /// deletion through ClearTmpObjects.
        /// </summary>
        public IntPtr CreateTmpBrush(Color color)
        {
            IntPtr hBrush;
            if (TmpStackPointer >= MAX_TMP_OBJ_STACK - 1)
            {
                // ignore
                return IntPtr.Zero;
            }
            hBrush = Win32.CreateSolidBrush(Win32.Color2COLORREF(color));
            _tmpObjStack[TmpStackPointer++] = hBrush;
            return hBrush;
        }

        /// <summary>
        /// Deletes temporary objects from the top of the stack down until TmpStackPointer equals
        /// toPointer, so objects an outer caller made below that mark survive. A toPointer at or
        /// above the current pointer does nothing. Example: pointer 5 and toPointer 2 delete slots
        /// 4, 3 and 2.
        /// </summary>
        public void ClearTmpObjects(int toPointer)
        {
            IntPtr p;
            while (TmpStackPointer > toPointer)
            {
                p = _tmpObjStack[TmpStackPointer - 1];
                Win32.DeleteObject(p);
                // Zeroing the slot leaves no stale handle behind in the stack.
                _tmpObjStack[TmpStackPointer - 1] = IntPtr.Zero;
                TmpStackPointer--;
            }
        }

        /// <summary>
        /// Pool of POINT arrays shared by all instances. It is created lazily by whichever of
        /// GetBuffer or ReturnBuffer runs first.
        /// </summary>
        static Stack<Win32.POINT[]> s_ptBuffers = null;

        /// <summary>
        /// Guards s_ptBuffers, including its lazy creation, because the pool is static.
        /// </summary>
        static object s_ptBufferLock = new object();

        /// <summary>
        /// Returns an array of at least size points. It pops pooled arrays until one is large
        /// enough; arrays popped on the way that are too small are dropped from the pool, and with
        /// no match it allocates exactly size points. Example: with a length-4 array on top and a
        /// length-16 one below, a request for 8 drops the 4 and returns the 16.
        /// </summary>
        public static Win32.POINT[] GetBuffer(uint size)
        {
            lock (s_ptBufferLock)
            {
                if (s_ptBuffers == null)
                {
                    s_ptBuffers = new Stack<Win32.POINT[]>(4);
                }
                Win32.POINT[] pts;
                while (s_ptBuffers.Count > 0)
                {
                    pts = s_ptBuffers.Pop();
                    if (pts.Length >= size)
                    {
                        return pts;
                    }
                }
                pts = new Win32.POINT[size];
                return pts;
            }
        }

        /// <summary>
        /// Pushes the array back for reuse without clearing or checking it, so the caller must stop
        /// using it after this call.
        /// </summary>
        public static void ReturnBuffer(Win32.POINT[] buff)
        {
            lock (s_ptBufferLock)
            {
                if (s_ptBuffers == null)
                {
                    s_ptBuffers = new Stack<Win32.POINT[]>(4);
                }
                s_ptBuffers.Push(buff);
            }
        }

        /// <summary>
        /// Rectangle overload of dcFillRect.
        /// </summary>
        public void FillRect(Rectangle r, Color color)
        {
            EnsureInitialized();
            dcFillRect(r.X, r.Y, r.Width, r.Height, color);
        }

        /// <summary>
        /// Fills x, y, w, h with color by making it the opaque background color and calling
        /// ExtTextOut with no text on _dcRect1. The background color and mode stay changed and are
        /// not recorded in _restoreState. Nothing is drawn when the DC handle is zero.
        /// </summary>
        public void dcFillRect(int x, int y, int w, int h, Color color)
        {
            EnsureInitialized();
            if (_hDC != IntPtr.Zero)
            {
                _dcRect1.Left = x;
                _dcRect1.Top = y;
                _dcRect1.Width = w;
                _dcRect1.Height = h;
                Win32.SetBkColor(_hDC, Win32.Color2COLORREF(color));
                Win32.SetBkMode(_hDC, (int)Win32.BkMode.OPAQUE);
                // With a null string and a zero count, the call paints just the rectangle in the
                // background color.
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
            }
        }

        /// <summary>
        /// Draws the first count points as a polygon with a one-pixel inside-frame outline and
        /// returns Polygon's result. If borderColor has alpha 0, the pen takes fillColor and the
        /// brush is NULL_BRUSH, so only an outline in the fill color is drawn.
        /// </summary>
        public bool dcPolygon(Win32.POINT[] points, int count, Color borderColor, Color fillColor)
        {
            bool ret;
            int tmpPointer;
            int validity;
            // Both marks are taken before any Select call, so the cleanup at the end undoes only
            // this method's changes.
            tmpPointer = this.TmpStackPointer;
            validity = _restoreState.Validity;

            this.SelectPen(this.CreateTmpPen(
                Win32.PenStyle.PS_INSIDEFRAME,
                1,
                borderColor.A != 0 ? borderColor : fillColor));
            this.SelectBrush(borderColor.A != 0 ? this.CreateTmpBrush(fillColor) : Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));
            ret = Win32.Polygon(_hDC, points, count);

            // Passing the earlier validity as the except mask puts back only the items this call
            // recorded; items an outer caller recorded stay for its own Restore. This runs before
            // ClearTmpObjects so that deletion comes after the restore.
            _restoreState.Restore(_hDC, validity);
            this.ClearTmpObjects(tmpPointer);
            return ret;
        }

        /// <summary>
        /// Lets control c paint its background into this DC by sending WM_ERASEBKGND with the DC as
        /// wParam. First the viewport origin moves to offsetX, offsetY, so c's coordinates land at
        /// that offset. Nothing happens if c is null, disposed or has no handle.
        /// </summary>
        public void InvokeEraseBackground(Control c, int offsetX, int offsetY)
        {
            if (c != null && c.IsHandleCreated && !c.IsDisposed)
            {
                Win32.POINT lastOrigin;
                Win32.SetViewportOrgEx(_hDC, offsetX, offsetY, out lastOrigin);
                Win32.SendMessage(c.Handle, (int)Win32.WM.ERASEBKGND, _hDC, IntPtr.Zero);
                // Sets the origin back to the value SetViewportOrgEx returned, so later drawing is
                // not shifted.
                Win32.SetViewportOrgEx(_hDC, lastOrigin.X, lastOrigin.Y, out lastOrigin);
            }
        }

        /// <summary>
        /// Draws a frame of the given thickness, square or rounded, with an optional fill and an
        /// optional color painted into the corners outside the rounding. Any color with alpha 0 is
        /// not drawn. Thickness and radius are clamped to 0..limit, half the smaller side: pos
        /// 40x20 with thickness 15 gives limit 10 and ddw 10.
        /// </summary>
        public void dcDrawFrame(Rectangle pos, int thickness,
            int cornerRadius, Color frameColor, Color fillColor, Color cornerFillColor)
        {
            int limit = Math.Min(pos.Width, pos.Height) / 2;
            int ddw = thickness;
            int ddr = cornerRadius;
            if (ddw < 0)
            {
                ddw = 0;
            }
            else if (ddw > limit)
            {
                ddw = limit;
            }
            if (ddr < 0)
            {
                ddr = 0;
            }
            else if (ddr > limit)
            {
                ddr = limit;
            }
            Rectangle r = pos;
            // Rectangles two pixels or smaller in either direction get at most a plain fill. That
            // happens only when thickness is not positive and fillColor is visible, and then the
            // ternary yields fillColor.
            if (r.Width <= 2 || r.Height <= 2)
            {
                if (thickness <= 0 && fillColor.A != 0)
                {
                    this.dcFillRect(r.X, r.Y, r.Width, r.Height, 
                        thickness > 0 ? frameColor : fillColor);
                }
                return;
            }
            Win32.RECT rect = new Win32.RECT(r);
            if (ddr <= 0)
            {   // rectangular frame
                // The fill comes first so that the frame bands dcDrawRectFrame draws along the
                // edges end up on top of it.
                if (fillColor.A != 0)
                {
                    this.dcFillRect(rect.X, rect.Y, rect.Width, rect.Height, fillColor);
                }
                if (ddw > 0)
                {
                    dcDrawRectFrame(r, ddw, frameColor);
                }
            }
            else
            {   // rounded frame
                // ax is (ddw - 1) / 2, for example 2 when ddw is 5, and it enlarges the erased
                // corner radius to ddr + ax.
                int ax = ddw > 0 ? (ddw - 1) / 2 : 0;
                if (cornerFillColor.A != 0)
                {   // erase edges
                    dcEraseRoundedBackground(r, ddr + ax, cornerFillColor);
                }
                IntPtr hBrush = IntPtr.Zero;
                // shrx insets left and top and shry insets right and bottom by about half the pen
                // width, because a PS_SOLID pen wider than one pixel is centered on the RoundRect
                // outline. ddw 5 gives 2 and 2, and ddw 4 gives 2 and 1.
                int shrx = 0;
                int shry = 0;
                if (ddw > 0)
                {
                    shrx = ddw / 2;
                    shry = (ddw - 1) / 2;
                    // If the inset would leave two pixels or fewer, the left and top inset is
                    // dropped first; after a second check, the right and bottom one is dropped
                    // too.
                    if (rect.Width - (shrx + shry) <= 2 || rect.Height - (shrx + shry) <= 2)
                    {
                        shrx = 0;
                    }
                    if (rect.Width - (shrx + shry) <= 2 || rect.Height - (shrx + shry) <= 2)
                    {
                        shry = 0;
                    }
                }
                else
                {
                    // With no frame, NULL_PEN is selected, and GDI fills a shape drawn with a null
                    // pen one pixel short on the right and bottom; -1 extends those edges to make
                    // up for it.
                    shry = -1;
                }
                IntPtr hOldBrush, hPen = IntPtr.Zero;
                // The created brush and pen are deselected before they are deleted below, while
                // stock objects are only selected and never deleted.
                if (fillColor.A != 0)
                {
                    hBrush = Win32.CreateSolidBrush(Win32.Color2COLORREF(fillColor));
                    hOldBrush = Win32.SelectObject(_hDC, hBrush);
                }
                else
                {
                    hOldBrush = Win32.SelectObject(_hDC, Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));
                }
                IntPtr hOldPen, hNewPen = IntPtr.Zero;
                if (frameColor.A != 0 && ddw > 0)
                {
                    hNewPen = Win32.CreatePen((int)Win32.PenStyle.PS_SOLID, ddw, Win32.Color2COLORREF(frameColor));
                    hOldPen = Win32.SelectObject(_hDC, hNewPen);
                }
                else
                {
                    hOldPen = Win32.SelectObject(_hDC, Win32.GetStockObject(Win32.StockObjects.NULL_PEN));
                }
                // An ellipse width and height of 2 * ddr give corner arcs of radius ddr.
                Win32.RoundRect(_hDC, rect.X + shrx, rect.Y + shrx, rect.Right - shry, rect.Bottom - shry, 2 * ddr, 2 * ddr);

                Win32.SelectObject(_hDC, hOldPen);
                Win32.SelectObject(_hDC, hOldBrush);
                if (hBrush != IntPtr.Zero)
                {
                    Win32.DeleteObject(hBrush);
                }
                if (hNewPen != IntPtr.Zero)
                {
                    Win32.DeleteObject(hNewPen);
                }
            }

        }

        /// <summary>
        /// Paints color into the corners of rect that a rounded shape of radius roundingRadius
        /// leaves uncovered, filling whole corner squares or edge bands; dcDrawFrame draws its
        /// RoundRect over this afterwards. A radius reaching half the width gives full-width top
        /// and bottom bands, half the height gives full-height side bands, and both fill the whole
        /// rect. Example: 20x40 with radius 12 reaches half the width (10) but not half the height
        /// (20), so two full-width bands of 13 rows are filled.
        /// </summary>
        public void dcEraseRoundedBackground(Rectangle rect, int roundingRadius, Color color)
        {
            bool widthTotal = false;
            bool heightTotal = false;
            int r = roundingRadius;
            if (r >= rect.Width / 2)
            {
                r = rect.Width / 2;
                widthTotal = true;
            }
            if (r >= rect.Height / 2)
            {
                r = rect.Height / 2;
                heightTotal = true;
            }

            // Background color and mode are set here for the ExtTextOut fills below and remain
            // changed after return.
            Win32.SetBkColor(_hDC, Win32.Color2COLORREF(color));
            Win32.SetBkMode(_hDC, (int)Win32.BkMode.OPAQUE);

            if (widthTotal)
            {
                if (heightTotal)
                {
                    FillRect(rect, color);
                }
                else
                {
                    _dcRect1.Left = rect.Left;
                    _dcRect1.Top = rect.Top;
                    _dcRect1.Width = rect.Width;
                    // Band sizes use the unclamped roundingRadius, not r.
                    _dcRect1.Height = roundingRadius + 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                    // The second band starts at rect.Bottom - roundingRadius - 1, so its
                    // roundingRadius + 1 rows end at rect.Bottom.
                    _dcRect1.Y = rect.Bottom - roundingRadius - 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                }
            }
            else
            {
                if (heightTotal)
                {
                    _dcRect1.Left = rect.Left;
                    _dcRect1.Top = rect.Top;
                    _dcRect1.Width = roundingRadius + 1;
                    _dcRect1.Height = rect.Height;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                    // The second band starts at rect.Right - roundingRadius - 1, so its columns
                    // end at rect.Right.
                    _dcRect1.X = rect.Right - roundingRadius - 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                }
                else
                {
                    // NW corner
                    _dcRect1.Left = rect.Left;
                    _dcRect1.Top = rect.Top;
                    _dcRect1.Width = roundingRadius + 1;
                    _dcRect1.Height = roundingRadius + 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                    // The square then moves to the NE, SE and SW corners in turn, with one
                    // coordinate changed each time; each square is roundingRadius + 1 pixels on a
                    // side.
                    _dcRect1.X = rect.Right - roundingRadius - 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                    _dcRect1.Y = rect.Bottom - roundingRadius - 1;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                    _dcRect1.X = rect.X;
                    Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
                }
            }
        }

        /// <summary>
        /// Draws a rounded outline with a 3D look: a one-pixel outer outline in frameColor with an
        /// optional face fill, then an inner outline one pixel in. Clip regions split the drawing,
        /// so the top-left part gets the light pen and the bottom-right part the shadow pens.
        /// pressed swaps the light and dark colors, and a faceColor with alpha 0 leaves the face
        /// unfilled.
        /// </summary>
        public void dcDrawRounded3DFrame(Rectangle rect, int roundingRadius, bool pressed, Color frameColor,
            Color faceColor)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            // r is clamped to half of each side so the corner ellipses fit inside rect.
            int r = roundingRadius;
            if (r > rect.Width / 2)
            {
                r = rect.Width / 2;
            }
            if (r > rect.Height / 2)
            {
                r = rect.Height / 2;
            }

            int borderThickness = 1; // 3D border
            int margin = 1; // springs out
            Rectangle rect1 = rect;
            // offset sets how far the clip is pulled in from the right and bottom: (r - 1) / 2
            // with a floor of 2 * margin. r 10 gives 4, and r 3 gives 1, raised to 2.
            int offset = (r - 1) / 2;
            if (offset < 2 * margin)
            {
                offset = 2 * margin;
            }

            // Up to five temporary objects are created here: the frame pen, the face brush, the
            // light and dark pens and, when pressed, a shadow pen. All of them are deleted at the
            // end by ClearTmpObjects.
            int tmpPointer = this.TmpStackPointer;
            IntPtr hNewPen = CreateTmpPen(Win32.PenStyle.PS_SOLID, borderThickness, frameColor);
            IntPtr hOldPen = Win32.SelectObject(_hDC, hNewPen);

            IntPtr hOldBrush;
            IntPtr hBknBrush = Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH);
            IntPtr hBrush;

            if (faceColor.A != 0)
            {
                hBrush = CreateTmpBrush(faceColor);
            }
            else
            {
                hBrush = IntPtr.Zero;
            }
            if (hBrush != IntPtr.Zero)
            {
                hOldBrush = Win32.SelectObject(_hDC, hBrush);
            }
            else
            {   // transparent face
                hOldBrush = Win32.SelectObject(_hDC, hBknBrush); // NULL_BRUSH
            }
            Win32.RoundRect(_hDC, rect1.X, rect1.Y, rect1.Right, rect1.Bottom,
                2 * r, 2 * r);


            // store current clip region
            IntPtr hClipRgn = IntPtr.Zero;
            IntPtr hStoreRgn = Win32.CreateRectRgn(
                rect1.Left, rect1.Top, rect1.Right - offset, rect1.Bottom - offset);
            // GetClipRgn copies an existing clip into hStoreRgn and returns 1. A result of 0 or
            // less means there is no clip to keep, so the handle is reused as hClipRgn and
            // hStoreRgn is zeroed, which later leads to clipping being removed.
            if (Win32.GetClipRgn(_hDC, hStoreRgn) <= 0)
            {
                hClipRgn = hStoreRgn;
                hStoreRgn = IntPtr.Zero;
            }
            // Limits drawing to the top-left part of rect1, leaving out offset pixels at the right
            // and bottom.
            Win32.IntersectClipRect(_hDC, rect1.Left, rect1.Top,
                rect1.Right - offset, rect1.Bottom - offset);

            if (hClipRgn == IntPtr.Zero)
            {
                hClipRgn = Win32.CreateRectRgn(
                rect1.Left, rect1.Top, rect1.Right - offset, rect1.Bottom - offset);
            }
            // Copies the combined clip, now including the intersection, into hClipRgn so it can be
            // shifted below.
            Win32.GetClipRgn(_hDC, hClipRgn);
            Rectangle rect2 = rect1;
            rect2.X += margin;
            rect2.Y += margin;
            int doubleMargin = 2 * margin;
            rect2.Width -= doubleMargin;
            rect2.Height -= doubleMargin;
            // rr keeps the inner outline concentric: radius r - margin on a rectangle margin
            // pixels in on each side.
            int rr = r - margin;

            // NULL_BRUSH from here on, so the inner and repeated outlines do not paint over the
            // face.
            Win32.SelectObject(_hDC, hBknBrush); // NULL_BRUSH
            IntPtr hLightPen = CreateTmpPen(Win32.PenStyle.PS_SOLID, borderThickness,
                pressed ? Utilities.GetDarkerColor(0.7f, frameColor) : Utilities.GetLighterColor(0.5f, frameColor));
            IntPtr hBlackPen = CreateTmpPen(Win32.PenStyle.PS_SOLID, borderThickness,
                pressed ? Utilities.GetLighterColor(0.5f, frameColor) : Utilities.GetDarkerColor(0.7f, frameColor));
            Win32.SelectObject(_hDC, hLightPen);
            // Light stroke: only the part of the inner outline inside the top-left clip is drawn.
            Win32.RoundRect(_hDC, rect2.X, rect2.Y, rect2.Right, rect2.Bottom, 2 * rr, 2 * rr);

            // Shifting the clip by offset in both directions moves the visible window to the
            // bottom-right part of the shape for the shadow strokes.
            Win32.OffsetRgn(hClipRgn, offset, offset);
            Win32.SelectClipRgn(_hDC, hClipRgn);

            if (!pressed)
            {
                // Not pressed: the inner outline is redrawn in frameColor, covering the light
                // stroke in the bottom-right part, and the outer outline then gets the dark pen.
                Win32.SelectObject(_hDC, hNewPen);
                Win32.RoundRect(_hDC, rect2.X, rect2.Y, rect2.Right, rect2.Bottom, 2 * rr, 2 * rr);
                Win32.SelectObject(_hDC, hBlackPen);
            }
            else
            {
                // In this branch pressed is true, so the shadow pen is frameColor darkened by 0.7.
                // The outer outline then gets hBlackPen, which holds the lighter color when
                // pressed.
                IntPtr hShadowPen = CreateTmpPen(Win32.PenStyle.PS_SOLID, borderThickness,
                    pressed ? Utilities.GetDarkerColor(0.7f, frameColor) : frameColor);
                Win32.SelectObject(_hDC, hShadowPen);
                Win32.RoundRect(_hDC, rect2.X, rect2.Y, rect2.Right, rect2.Bottom, 2 * rr, 2 * rr);
                Win32.SelectObject(_hDC, hBlackPen);
            }
            // The outer outline is redrawn inside the shifted clip with the pen selected just
            // before.
            Win32.RoundRect(_hDC, rect1.X, rect1.Y, rect1.Right, rect1.Bottom, 2 * r, 2 * r);
            // Puts back the saved clip, or removes clipping if none existed, then frees the region
            // handles; SelectClipRgn works on a copy of the region, so the handles can be deleted
            // right after.
            if (hStoreRgn != IntPtr.Zero)
            {
                Win32.SelectClipRgn(_hDC, hStoreRgn);
                Win32.DeleteObject(hStoreRgn);
            }
            else
            {
                Win32.SelectClipRgn(_hDC, IntPtr.Zero);
            }
            if (hClipRgn != IntPtr.Zero)
            {
                Win32.DeleteObject(hClipRgn);
            }

            // The original pen and brush go back before ClearTmpObjects deletes the temporary
            // ones.
            Win32.SelectObject(_hDC, hOldPen);
            Win32.SelectObject(_hDC, hOldBrush);
            this.ClearTmpObjects(tmpPointer);
        }

        /// <summary>
        /// Draws a flat rectangular frame of thickness pixels inside r as four opaque bands. Top
        /// and bottom span the full width and left and right the full height, so the corners are
        /// painted twice. Example: r at (10,10) of size 30x20 with thickness 3 gives top rows
        /// 10-12, bottom rows 27-29, left columns 10-12 and right columns 37-39.
        /// </summary>
        public void dcDrawRectFrame(Rectangle r, int thickness, Color color)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            
            // A frame at least as thick as a side leaves no hole, so the whole rectangle is
            // filled.
            if (r.Width <= thickness || r.Height <= thickness)
            {
                this.FillRect(r, color);
                return;
            }

            if (_hDC != IntPtr.Zero)
            {
                // Background color and mode remain changed after return.
                Win32.SetBkColor(_hDC, Win32.Color2COLORREF(color));
                Win32.SetBkMode(_hDC, (int)Win32.BkMode.OPAQUE);

                //top
                _dcRect1.InitializeFrom(r);
                _dcRect1.Bottom = r.Top + thickness;
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);

                //bottom
                _dcRect1.Bottom = r.Bottom;
                _dcRect1.Top = _dcRect1.Bottom - thickness;
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);

                //left
                _dcRect1.Top = r.Top;
                _dcRect1.Bottom = r.Bottom;
                _dcRect1.Right = _dcRect1.Left + thickness;
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);

                //right
                _dcRect1.Right = r.Right;
                _dcRect1.Left = _dcRect1.Right - thickness;
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);

            }
        }

        /// <summary>
        /// Draws a rectangular 3D frame. The outer top and left edges are in frameColor, and the
        /// outer bottom and right edges are in a darker shade when raised or a lighter one when
        /// pressed. For thickness above 1, inner bands step in shade toward those edges. lighter
        /// and darker are the factors handed to Utilities, and pressed swaps which side gets which.
        /// </summary>
        public void dcDrawRect3DFrame(Rectangle r, int thickness, bool pressed, Color frameColor, float lighter, float darker)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            int i;
            // right and bottom start as the last pixel column and row inside r.
            int right = r.Right - 1;
            int bottom = r.Bottom - 1;
            uint extTextOutOptions = 6u;

            Win32.SetBkColor(_hDC, Win32.Color2COLORREF(frameColor));
            Win32.SetBkMode(_hDC, (int)Win32.BkMode.OPAQUE);

            _dcRect1.Left = r.X;
            _dcRect1.Top = r.Y;
            _dcRect1.Right = r.Right;
            _dcRect1.Bottom = r.Y + 1; // top
            Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);

            _dcRect1.Right = r.X + 1;
            _dcRect1.Bottom = r.Bottom; // left
            Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
            if (thickness > 1)
            {   // use gradient color bands for inner edges
                int top = r.Y + 1;
                int left = r.X + 1;
                // Stepping in by one keeps the inner bands off the outermost bottom row and right
                // column, which are painted at the end.
                bottom--;
                right--;
                // v = i / (thickness - 1) reaches 1.0 on the innermost band; thickness 3 gives v
                // 0.5 and then 1.0.
                float tf = (float)(thickness - 1);

                // Stops after thickness - 1 bands or once opposite bands meet, so a thick frame on
                // a small rectangle does not cross over itself.
                for (i = 1; i < thickness && top <= bottom && left <= right; i++)
                {
                    float v = (float)i / tf;
                    // Top and left inner bands use the factor v * lighter when raised and v *
                    // -darker when pressed, so they are strongest on the innermost band.
                    Win32.SetBkColor(_hDC, Win32.Color2COLORREF(Utilities.GetLighterColor(
                        v * (!pressed ? lighter : -darker), frameColor)));
                    _dcRect1.Left = left;
                    _dcRect1.Top = top;
                    // Each band is one pixel wide: top and left bands move top and left inward,
                    // and bottom and right bands pull bottom and right in, so the next band lands
                    // one pixel further inside.
                    if (top <= bottom)
                    {   // top
                        _dcRect1.Right = right + 1; // top
                        _dcRect1.Bottom = top + 1; // top
                        Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
                        top++;
                    }
                    if (left <= right)
                    {   // left     
                        _dcRect1.Right = left + 1; // left
                        _dcRect1.Bottom = bottom + 1; // left
                        Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
                        left++;
                    }
                    // Bottom and right bands use (1 - v) with the roles swapped, so they are
                    // strongest next to the outer edge.
                    Win32.SetBkColor(_hDC, Win32.Color2COLORREF(Utilities.GetLighterColor(
                        (1.0f - v) * (pressed ? lighter : -darker), frameColor)));
                    if (top <= bottom)
                    {   // bottom
                        _dcRect1.Left = left;
                        _dcRect1.Top = bottom;
                        _dcRect1.Right = right + 1; // bottom
                        _dcRect1.Bottom = bottom + 1; // bottom
                        Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
                        bottom--;
                    }
                    if (left <= right)
                    {   // right
                        _dcRect1.Left = right; // right
                        _dcRect1.Top = top;
                        _dcRect1.Right = right + 1; // right
                        _dcRect1.Bottom = bottom + 1; // right
                        Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
                        right--;
                    }
                }
            }
            // Full-strength shade for the outermost bottom row and right column, each starting one
            // pixel in from the left and top edges.
            Win32.SetBkColor(_hDC, Win32.Color2COLORREF(pressed ? Utilities.GetLighterColor(lighter, frameColor) : Utilities.GetDarkerColor(darker, frameColor)));

            _dcRect1.Left = r.X + 1;
            _dcRect1.Top = r.Bottom - 1;
            _dcRect1.Right = r.Right - 1;
            _dcRect1.Bottom = r.Bottom;// thick bottom
            Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);

            _dcRect1.Left = r.Right - 1; 
            _dcRect1.Top = r.Y + 1;
            _dcRect1.Right = r.Right;
            _dcRect1.Bottom = r.Bottom - 1; // thick right
            Win32.ExtTextOut(_hDC, 0, 0, extTextOutOptions, ref _dcRect1, null, 0, null);
        }

        /// <summary>
        /// Draws a progress bar inside rectBounds, painting only where it meets rectClip. The order
        /// is border, inset by border and padding, track, then the progress segment. progress and
        /// zeroOffset are pixel distances along the bar, measured from the left when horizontal and
        /// from the bottom when vertical. Progress above zeroOffset fills between them in
        /// ProgressColor, and progress below it fills in NegativeProgressColor; image handles in p,
        /// when non-zero, replace the solid track or progress fill.
        /// </summary>
        public void dcDrawProgressBar(Rectangle rectBounds, Rectangle rectClip, int zeroOffset, 
            int progress, Renderer.ProgressPaintParams p)
        {
            Rectangle rect = rectBounds;
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            Rectangle rectClient = rectClip;
            if (rectClient.Width <= 0 || rectClient.Height <= 0)
            {
                return;
            }

            // 3D borders use the pressed style. Color.Empty has alpha 0, so the flat frame gets no
            // fill and no corner erase.
            if (p.BorderThickness > 0)
            {
                if (p.BorderStyle == RenderingStyle.Flat)
                {
                    dcDrawFrame(rect, p.BorderThickness, p.CornerRadius, 
                        p.BorderColor, Color.Empty, Color.Empty);
                }
                else if (p.CornerRadius > 0)
                {
                    dcDrawRounded3DFrame(rect, p.CornerRadius, true,
                        p.BorderColor, Color.Empty);
                }
                else
                {
                    dcDrawRect3DFrame(rect, p.BorderThickness, true,
                        p.BorderColor,0.7f, 0.5f);
                }
                // Border thickness comes off each side even for the rounded 3D frame, which itself
                // draws one-pixel outlines.
                rect.Inflate(-p.BorderThickness, -p.BorderThickness);
                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    return;
                }
            }

            if (p.Padding > 0)
            {
                rect.Inflate(-p.Padding, -p.Padding);
                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    return;
                }
            }

            if (p.hTrackImage != IntPtr.Zero)
            {
                // The track image spans the whole length with end caps on both sides.
                int areaLength = p.Orientation == Orientation.Horizontal ? rect.Width : rect.Height;
                dcSpanProgressImage(p.hTrackImage, p.TrackImageHasAlpha, p.TrackImage.Width, p.TrackImage.Height,
                    p.Orientation, areaLength, true,
                    rect, rectClient);
            }
            else
            {   // background
                Rectangle rectProgress = rect;
                // Clipping is done by intersection; a track entirely outside rectClient becomes an
                // empty rectangle and fills nothing.
                rectProgress.Intersect(rectClient);
                dcFillRect(rectProgress.X, rectProgress.Y, rectProgress.Width, rectProgress.Height, p.NonProgressColor);
            }
            
            if (p.hProgressImage != IntPtr.Zero)
            {
                // Only positive progress draws the progress image; zeroOffset plays no part on
                // this path.
                if (progress > 0)
                {
                    dcSpanProgressImage(p.hProgressImage, p.ProgressImageHasAlpha,
                        p.ProgressImage.Width, p.ProgressImage.Height,
                        p.Orientation, progress, p.EndCap,
                        rect, rectClient);
                }
            }
            else 
            {   // progress bar
                Rectangle rectProgress;
                // Example, horizontal with rect.X 10, zeroOffset 20 and progress 50: X is 30 and
                // width 30. Vertical with rect.Bottom 100: height 30 and Y 50, covering rows
                // 50-79, which is 20 to 50 pixels up from the bottom.
                if (progress > zeroOffset)
                {   // positive
                    rectProgress = rect;
                    if (p.Orientation == Orientation.Horizontal)
                    {
                        rectProgress.Width = (int)progress - zeroOffset;
                        rectProgress.X = rect.X + zeroOffset;
                    }
                    else
                    {
                        rectProgress.Height = (int)progress - zeroOffset;
                        rectProgress.Y = rect.Bottom - (int)progress;
                    }
                    rectProgress.Intersect(rectClient);
                    dcFillRect(rectProgress.X, rectProgress.Y, rectProgress.Width, rectProgress.Height, p.ProgressColor);
                }
                else if (progress < zeroOffset)
                {   // negative
                    // Example with zeroOffset 20 and progress 5: horizontal gives X rect.X + 5 and
                    // width 15; vertical gives Y rect.Bottom - 20 and height 15, covering 5 to 20
                    // pixels up from the bottom.
                    rectProgress = rect;
                    if (p.Orientation == Orientation.Horizontal)
                    {
                        rectProgress.Width = zeroOffset - (int)progress;
                        rectProgress.X = rect.X + (int)progress;
                    }
                    else
                    {
                        rectProgress.Height = zeroOffset - (int)progress;
                        rectProgress.Y = rect.Bottom - zeroOffset;
                    }
                    rectProgress.Intersect(rectClient);
                    dcFillRect(rectProgress.X, rectProgress.Y, rectProgress.Width, rectProgress.Height,
                        p.NegativeProgressColor);
                }
            }
        }

        /// <summary>
        /// Draws a round slider thumb. When rect is larger than 2x2, a 3-pixel shadow arc goes on
        /// an ellipse shifted one pixel right and down. The thumb ellipse follows with a 1-pixel
        /// borderColor outline and a fillColor inside, one pixel smaller on the right and bottom.
        /// The pen and brush current on entry are put back before the temporary ones are deleted.
        /// </summary>
        public void dcDrawOvalThumbBar(Rectangle rect, Color borderColor, Color borderShadowColor, Color fillColor)
        {
            Rectangle rect1 = rect;
            IntPtr hOldPen, hNewPen;
            IntPtr hOldBrush, hNewBrush;
            int stackPtr;
            if (rect1.Width > 0 && rect1.Height > 0)
            {
                stackPtr = this.TmpStackPointer;
                hOldPen = Win32.GetCurrentObject(_hDC, Win32.ObjectType.OBJ_PEN);
                hOldBrush = Win32.GetCurrentObject(_hDC, Win32.ObjectType.OBJ_BRUSH);

                if (rect1.Width > 2 && rect1.Height > 2)
                {   // paint shadow "circle", a very thick arc
                    hNewPen = CreateTmpPen(Win32.PenStyle.PS_INSIDEFRAME, 3, borderShadowColor);
                    Win32.SelectObject(_hDC, hNewPen);
                    Win32.SelectObject(_hDC, Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));
                    // The arc runs from the left-middle point to the top-middle point of the
                    // shifted ellipse in the DC's arc direction, with NULL_BRUSH selected so
                    // nothing is filled.
                    Win32.Arc(_hDC,
                        rect1.X + 1, rect1.Y + 1, rect1.Right, rect1.Bottom,
                        rect1.X + 1, rect1.Y + rect1.Height / 2,
                        rect1.X + rect1.Width / 2, rect1.Y + 1);
                }

                // paint thumb ellipse
                hNewPen = CreateTmpPen(Win32.PenStyle.PS_INSIDEFRAME, 1, borderColor);
                hNewBrush = CreateTmpBrush(fillColor);
                Win32.SelectObject(_hDC, hNewPen);
                Win32.SelectObject(_hDC, hNewBrush);
                Win32.Ellipse(_hDC, rect1.X, rect1.Y, rect1.Right - 1, rect1.Bottom - 1);

                Win32.SelectObject(_hDC, hOldBrush);
                Win32.SelectObject(_hDC, hOldPen);

                this.ClearTmpObjects(stackPtr);

            }

        }

        /// <summary>
        /// Draws a square slider thumb: shadow lines on the last row and column of rect, a
        /// one-pixel borderColor frame on the rest, highlight lines along the inner top and left,
        /// and fillColor inside. Example for 20x10 at (0,0): shadow on row 9 and column 19, a frame
        /// on 19x9, a highlight on row 1 from x 1 to 17 and on column 1 from y 2 to 7 (LineTo stops
        /// short of its end point), and a fill at (2,2) of size 16x6.
        /// </summary>
        public void dcDrawRectThumbBar(Rectangle rect, Color borderColor, Color borderShadowColor, Color borderHilightColor, Color fillColor)
        {
            if (rect.Width > 0 && rect.Height > 0)
            {
                int stackPtr = this.TmpStackPointer;
                // Only the pen is saved, because the frame and fill are background-color fills
                // that leave the brush untouched.
                IntPtr hOldPen = Win32.GetCurrentObject(_hDC, Win32.ObjectType.OBJ_PEN);

                Win32.SelectObject(_hDC, CreateTmpPen(
                    Win32.PenStyle.PS_INSIDEFRAME,
                    1, 
                    borderShadowColor));
                if (rect.Width > 1)
                {   // hide top right corner
                    Win32.MoveToEx(_hDC, rect.X + 1, rect.Bottom - 1, IntPtr.Zero);
                    Win32.LineTo(_hDC, rect.Right, rect.Bottom - 1);
                }
                if (rect.Height > 0)
                {	// hide bottom left corner
                    Win32.MoveToEx(_hDC, rect.Right - 1, rect.Y + 1, IntPtr.Zero);
                    Win32.LineTo(_hDC, rect.Right - 1, rect.Bottom);
                }


                Rectangle rect1 = rect;

                rect1.Width -= 1;
                rect1.Height -= 1;
                if (rect1.Width > 0 && rect1.Height > 0)
                {	// border
                    dcDrawRectFrame(rect1, 1, borderColor);
                    rect1.Width -= 2;
                    rect1.Height -= 2;
                    if (rect1.Width > 0 && rect1.Height > 0)
                    {
                        rect1.X += 1;
                        rect1.Y += 1;
                        Win32.SelectObject(_hDC, CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1,
                            borderHilightColor));
                        if (rect1.Width > 0)
                        {	// top
                            Win32.MoveToEx(_hDC, rect1.X, rect1.Y, IntPtr.Zero);
                            Win32.LineTo(_hDC, rect1.Right, rect1.Y);
                            rect1.Height -= 1;
                            rect1.Y += 1;
                        }
                        if (rect1.Height > 0)
                        {	// left
                            Win32.MoveToEx(_hDC, rect1.X, rect1.Y, IntPtr.Zero);
                            Win32.LineTo(_hDC, rect1.X, rect1.Bottom);
                            rect1.Width -= 1;
                            rect1.X += 1;
                        }
                        if (rect1.Width > 0 && rect1.Height > 0)
                        {	// background
                            dcFillRect(rect1.X, rect1.Y, rect1.Width, rect1.Height, fillColor);
                        }

                    }

                }
                Win32.SelectObject(_hDC, hOldPen);
                this.ClearTmpObjects(stackPtr);

            }
        }

        /// <summary>
        /// Draws a pointed slider thumb as a filled six-point polygon plus shadow and highlight
        /// polylines; with ticks on both sides it draws the square thumb instead. For vertical
        /// sliders the point faces right, or left with TickStyle.TopLeft; for horizontal ones it
        /// faces down, or up with TopLeft. polyBuffer must hold at least six points, and the pen
        /// and brush go through SelectPen and SelectBrush so they can be restored at the end.
        /// </summary>
        public void dcDrawStdThumbBar(Rectangle rect, Color borderColor, Color borderShadowColor, Color borderHilightColor,
            Color fillColor, TickStyle tickStyle, Orientation orientation,
            Win32.POINT[] polyBuffer)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            if (tickStyle == TickStyle.Both)
            {
                dcDrawRectThumbBar(rect, borderColor, borderShadowColor, borderHilightColor, fillColor);
                return;
            }

            // Both marks are taken before the first Select call, for the Restore and
            // ClearTmpObjects at the end.
            int validity= _restoreState.Validity;
            int tmpPointer = this.TmpStackPointer;

            if (orientation == Orientation.Vertical)
            {
                // The point is centered across rect.Height, which is made odd; subWidth is half of
                // it, and triHeight, at least 1, is the straight part before the slope. Example: a
                // 10x21 rect at (0,0) pointing right gives subWidth 10, triHeight 1 and the
                // polygon (0,0), (1,0), (8,9), (8,10), (1,19), (0,19).
                int width = rect.Height;
                if ((width & 1) == 0)
                {
                    width--;
                }
                if (width > 0)
                {    // calculate the diagonal slope 
                    int subWidth = width / 2;
                    int triHeight = rect.Width - subWidth - 1;
                    if (triHeight < 1)
                    {
                        triHeight = 1;
                    }
                    if (tickStyle != TickStyle.TopLeft)
                    {   // render to right
                        polyBuffer[0].X = rect.X;
                        polyBuffer[0].Y = rect.Y;
                        polyBuffer[1].X = rect.X + triHeight;
                        polyBuffer[1].Y = polyBuffer[0].Y;    // rect.Y
                        polyBuffer[2].X = rect.Right - 2;
                        polyBuffer[2].Y = rect.Y + subWidth - 1;
                        polyBuffer[3].X = polyBuffer[2].X;
                        polyBuffer[3].Y = polyBuffer[2].Y + 1; // rect.Y+subWidth
                        polyBuffer[4].X = polyBuffer[1].X;
                        polyBuffer[4].Y = rect.Bottom - 2; // rect.Bottom - 2
                        polyBuffer[5].X = polyBuffer[0].X;
                        polyBuffer[5].Y = polyBuffer[4].Y; // rect.Bottom - 2

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderColor));
                        SelectBrush(CreateTmpBrush(fillColor));
                        Win32.Polygon(_hDC, polyBuffer, 6);

                        polyBuffer[0].X = rect.X;
                        polyBuffer[0].Y = rect.Bottom - 1;
                        polyBuffer[1].X = rect.X + triHeight;
                        polyBuffer[1].Y = polyBuffer[0].Y; // rect.Bottom - 1
                        polyBuffer[2].X = rect.Right;
                        polyBuffer[2].Y = rect.Y + subWidth - 1;

                        // Shadow along the bottom edge and then up the lower slope toward the tip.
                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderShadowColor));
                        Win32.Polyline(_hDC, polyBuffer, 3);


                        polyBuffer[0].X = rect.X + 1;
                        polyBuffer[0].Y = rect.Bottom - 3;
                        polyBuffer[1].X = polyBuffer[0].X;
                        polyBuffer[1].Y = rect.Y + 1;
                        polyBuffer[2].X = rect.X + triHeight;
                        polyBuffer[2].Y = polyBuffer[1].Y; // rect.Y + 1

                        // Highlight up the left edge and then along the top edge.
                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderHilightColor
                            ));
                        Win32.Polyline(_hDC, polyBuffer, 3);

                        polyBuffer[0].X = rect.X + triHeight + 1;
                        polyBuffer[0].Y = rect.Y;
                        polyBuffer[1].X = rect.Right - 1;
                        polyBuffer[1].Y = rect.Y + subWidth - 1;

                        Win32.Polyline(_hDC, polyBuffer, 1);

                    }
                    else
                    {
                        polyBuffer[0].X = rect.X;
                        polyBuffer[0].Y = rect.Y + subWidth - 1;
                        // Pointing left: the tip sits at the left middle and the square part at
                        // the right.
                        polyBuffer[1].X = rect.Right - triHeight - 2;
                        polyBuffer[1].Y = rect.Y;
                        polyBuffer[2].X = rect.Right - 2;
                        polyBuffer[2].Y = polyBuffer[1].Y;
                        polyBuffer[3].X = polyBuffer[2].X;
                        polyBuffer[3].Y = rect.Bottom - 2;
                        polyBuffer[4].X = polyBuffer[1].X;
                        polyBuffer[4].Y = polyBuffer[3].Y; // rect.Bottom - 2
                        polyBuffer[5].X = polyBuffer[0].X;
                        polyBuffer[5].Y = polyBuffer[0].Y + 1; 

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderColor));
                        SelectBrush(CreateTmpBrush(fillColor));
                        Win32.Polygon(_hDC, polyBuffer, 6);

                        // Shadow along the bottom edge and then up the right edge.
                        polyBuffer[0].X = rect.Right - triHeight - 1;
                        polyBuffer[0].Y = rect.Bottom - 1;
                        polyBuffer[1].X = rect.Right - 1;
                        polyBuffer[1].Y = rect.Bottom - 1;
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Y - 1;

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_SOLID,
                            1, borderShadowColor));
                        Win32.Polyline(_hDC, polyBuffer, 3);

                        // Highlight along the top edge, down the upper slope to the tip, and along
                        // the lower slope.
                        polyBuffer[0].X = rect.Right - 3;
                        polyBuffer[0].Y = rect.Y + 1;
                        polyBuffer[1].X = rect.Right - triHeight - 2;
                        polyBuffer[1].Y = polyBuffer[0].Y;
                        polyBuffer[2].X = rect.X + 1;
                        polyBuffer[2].Y = rect.Y + subWidth - 1;
                        polyBuffer[3].X = polyBuffer[2].X;
                        polyBuffer[3].Y = rect.Y + subWidth; 
                        polyBuffer[4].X = polyBuffer[1].X + 1;
                        polyBuffer[4].Y = rect.Bottom - 2; 

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_SOLID,
                            1, borderHilightColor));
                        Win32.Polyline(_hDC, polyBuffer, 5);

                    }
                }
            }
            else
            {
                // The same scheme across rect.Width. Example: an 11x20 rect at (0,0) pointing down
                // gives subWidth 5 and the polygon (0,0), (9,0), (9,14), (5,18), (4,18), (0,14).
                int width = rect.Width;
                if ((width & 1) == 0)
                {
                    width--;
                }
                if (width > 0)
                {    // calculate the diagonal slope 
                    int subWidth = width / 2;
                    int triHeight = rect.Height - subWidth - 1;
                    if (triHeight < 1)
                    {
                        triHeight = 1;
                    }
                    if (tickStyle != TickStyle.TopLeft)
                    {   // render to right
                        polyBuffer[0].X = rect.X;
                        polyBuffer[0].Y = rect.Y;
                        polyBuffer[1].X = rect.Right - 2;
                        polyBuffer[1].Y = polyBuffer[0].Y;    // rect.Y
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Bottom - 1 - subWidth;
                        polyBuffer[3].X = rect.X + subWidth; 
                        polyBuffer[3].Y = rect.Bottom - 2;
                        polyBuffer[4].X = polyBuffer[3].X - 1;
                        polyBuffer[4].Y = polyBuffer[3].Y;
                        polyBuffer[5].X = polyBuffer[0].X;
                        polyBuffer[5].Y = polyBuffer[2].Y; 

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderColor));
                        SelectBrush(CreateTmpBrush(fillColor));
                        Win32.Polygon(_hDC, polyBuffer, 6);


                        // Shadow down the right edge and along the lower right slope to the tip.
                        polyBuffer[0].X = rect.Right - 1;
                        polyBuffer[0].Y = rect.Y;
                        polyBuffer[1].X = polyBuffer[0].X;
                        polyBuffer[1].Y = rect.Bottom - subWidth - 1;
                        polyBuffer[2].X = rect.X + subWidth - 1; 
                        polyBuffer[2].Y = rect.Bottom;

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_SOLID,
                            1, borderShadowColor));
                        Win32.Polyline(_hDC, polyBuffer, 3);

                        // Highlight along the top edge, down the left edge and along the lower
                        // left slope.
                        polyBuffer[0].X = rect.Right - 3;
                        polyBuffer[0].Y = rect.Y + 1;
                        polyBuffer[1].X = rect.X + 1;
                        polyBuffer[1].Y = polyBuffer[0].Y;
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Bottom - subWidth - 1; 
                        polyBuffer[3].X = rect.X + subWidth;
                        polyBuffer[3].Y = rect.Bottom - 2; 

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_SOLID,
                            1, borderHilightColor));
                        Win32.Polyline(_hDC, polyBuffer, 4);
                    }
                    else
                    {
                        // Pointing up: the tip is at the top middle and the square part below it.
                        polyBuffer[0].X = rect.X + subWidth - 1;
                        polyBuffer[0].Y = rect.Y + 1;
                        polyBuffer[1].X = rect.X;
                        polyBuffer[1].Y = rect.Y + subWidth;
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Bottom - 2;
                        polyBuffer[3].X = rect.Right - 2;
                        polyBuffer[3].Y = polyBuffer[2].Y;
                        polyBuffer[4].X = polyBuffer[3].X;
                        polyBuffer[4].Y = polyBuffer[1].Y;
                        polyBuffer[5].X = polyBuffer[0].X + 1;
                        polyBuffer[5].Y = polyBuffer[0].Y;

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderColor));
                        SelectBrush(CreateTmpBrush(fillColor));
                        Win32.Polygon(_hDC, polyBuffer, 6);


                        // Shadow from the tip down the right slope and the right edge, then along
                        // the bottom.
                        polyBuffer[0].X = rect.X + subWidth;
                        polyBuffer[0].Y = rect.Y;
                        polyBuffer[1].X = rect.Right - 1;
                        polyBuffer[1].Y = rect.Y + subWidth;
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Bottom - 1;
                        polyBuffer[3].X = rect.X;
                        polyBuffer[3].Y = polyBuffer[2].Y;

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderShadowColor));
                        Win32.Polyline(_hDC, polyBuffer, 4);

                        // Highlight down the left slope and the left edge.
                        polyBuffer[0].X = rect.X + subWidth - 1;
                        polyBuffer[0].Y = rect.Y + 2;
                        polyBuffer[1].X = rect.X + 1;
                        polyBuffer[1].Y = rect.Y + subWidth;
                        polyBuffer[2].X = polyBuffer[1].X;
                        polyBuffer[2].Y = rect.Bottom - 2; 

                        SelectPen(CreateTmpPen(
                            Win32.PenStyle.PS_INSIDEFRAME,
                            1, borderHilightColor));
                        Win32.Polyline(_hDC, polyBuffer, 3);
                    }
                }
            }
            // Restores before clearing, so the temporary pens and brush are deselected before they
            // are deleted.
            _restoreState.Restore(_hDC, validity);
            ClearTmpObjects(tmpPointer);
        }

        /// <summary>
        /// Draws slider ticks with a one-pixel pen in color, limited to clip: evenly spaced inner
        /// ticks of tickLength, and ticks of endTickLength at pixStart and pixEnd. Horizontal:
        /// bottomRight ticks start at bottomRightCoord and go down, and topLeft ticks start at
        /// topLeftCoord and go up. Vertical: the axes are swapped, with topLeft ticks going right
        /// from topLeftCoord and bottomRight ticks going left from bottomRightCoord. The pen is
        /// created and deleted within the call.
        /// </summary>
        public void dcDrawTicks(int pixStart, int pixEnd, int span, int step, bool topLeft,
            int topLeftCoord, bool bottomRight, int bottomRightCoord,
            Color color, ref Rectangle clip, 
            Orientation orientation, int tickLength, int endTickLength)
        {
            if (clip.Width == 0 || clip.Height == 0)
            {
                return;
            }
            float start, end;
            int tc, bc;
            IntPtr hPen, hOldPen;
            float tickInterval;
            float x;
            bool renderInnerTop, renderInnerBottom;
            float clipRight, clipBottom;
            int drawnAt;
            int iX;
            bool b;
            bool renderEndsTop, renderEndsBottom;
            if (orientation == Orientation.Horizontal)
            {
                start = clip.X;
                end = clip.Right;
                // Nothing is drawn when the clip's horizontal range misses pixStart..pixEnd; the
                // pen is created only after this check.
                if (start > pixEnd || end < pixStart)
                {
                    return;
                }
                bc = bottomRightCoord;
                tc = topLeftCoord;
                hPen = Win32.CreatePen((int)Win32.PenStyle.PS_SOLID, 1, Win32.Color2COLORREF(color));
                hOldPen = Win32.SelectObject(_hDC, hPen);
                // Inner ticks are drawn only when step is positive and span is at least a third of
                // step. tickInterval is the pixel distance per step: pixStart 10, pixEnd 210, span
                // 100 and step 10 give 20.
                if (span >= step / 3 && step > 0)
                {
                    tickInterval = ((float)((pixEnd - pixStart) * step)) / (float)span;
                    x = pixStart;
                    // Jumps to the last tick at or before the clip start. With clip.X 75 the
                    // example gives x = 10 + 20 * 3 = 70; ticks at 90, 110 and onward are drawn,
                    // while 70 fails the iX >= start test.
                    if (x < start)
                    {
                        x += tickInterval * (int)((start - x) / tickInterval);
                    }
                    // Each side is drawn only if its tick segment overlaps the clip's vertical
                    // range.
                    renderInnerTop = bottomRight && (bc < clip.Bottom && bc + tickLength > clip.Top);
                    renderInnerBottom = topLeft && (tc + 1 - tickLength < clip.Bottom && tc + 1 > clip.Top);
                    if (renderInnerTop || renderInnerBottom)
                    {
                        clipRight = Math.Min(pixEnd, clip.Right);
                        drawnAt = int.MaxValue;
                        // The loop stops before min(pixEnd, clip.Right), so a tick exactly on
                        // pixEnd comes only from the end-tick code below.
                        while (x < clipRight)
                        {
                            // Rounds to the nearest pixel, with halves going away from zero.
                            iX = (int)(x < 0 ? x - 0.5f : x + 0.5f);
                            if (iX != drawnAt && iX >= start && iX < end)
                            {
                                if (renderInnerTop)
                                {
                                    Win32.MoveToEx(_hDC, iX, bc, IntPtr.Zero);
                                    Win32.LineTo(_hDC, iX, bc + tickLength);
                                }
                                if (renderInnerBottom)
                                {
                                    Win32.MoveToEx(_hDC, iX, tc, IntPtr.Zero);
                                    Win32.LineTo(_hDC, iX, tc - tickLength);
                                }
                            }
                            x += tickInterval;
                        }
                    }
                }
                // End ticks use their own length and the same overlap test as the inner ticks.
                renderEndsTop = bottomRight && (bc < clip.Bottom && bc + endTickLength > clip.Top);
                if (renderEndsTop)
                {
                    if (pixStart >= start && pixStart < end)
                    {
                        Win32.MoveToEx(_hDC, pixStart, bc, IntPtr.Zero);
                        Win32.LineTo(_hDC, pixStart, bc + endTickLength);
                    }
                    if (pixEnd >= start && pixEnd < end)
                    {
                        Win32.MoveToEx(_hDC, pixEnd, bc, IntPtr.Zero);
                        Win32.LineTo(_hDC, pixEnd, bc + endTickLength);
                    }
                }
                renderEndsBottom = topLeft && (tc + 1 - endTickLength < clip.Bottom && tc + 1 > clip.Top);
                if (renderEndsBottom)
                {
                    if (pixStart >= start && pixStart < end)
                    {
                        Win32.MoveToEx(_hDC, pixStart, tc, IntPtr.Zero);
                        Win32.LineTo(_hDC, pixStart, tc - endTickLength);
                    }
                    if (pixEnd >= start && pixEnd < end)
                    {
                        Win32.MoveToEx(_hDC, pixEnd, tc, IntPtr.Zero);
                        Win32.LineTo(_hDC, pixEnd, tc - endTickLength);
                    }
                }

                Win32.SelectObject(_hDC, hOldPen);
                Win32.DeleteObject(hPen);
            }
            else
            {   // vertical
                // The same logic as the horizontal case, with clip.Y and clip.Bottom bounding the
                // tick positions.
                float top = clip.Y;
                float bottom = clip.Bottom;
                if (top > pixEnd || bottom < pixStart)
                {
                    return;
                }
                int inPos = topLeftCoord;
                int outPos = bottomRightCoord;
                IntPtr hPen2 = Win32.CreatePen((int)Win32.PenStyle.PS_SOLID, 1, Win32.Color2COLORREF(color));
                IntPtr hOldPen2 = Win32.SelectObject(_hDC, hPen2);

                if (span >= step / 3 && step > 0)
                {
                    tickInterval = ((float)((pixEnd - pixStart) * step)) / (float)span;
                    x = pixStart;
                    if (x < top)
                    {
                        x += tickInterval * (int)((top - x) / tickInterval);
                    }
                    // topLeft ticks go right from inPos and bottomRight ticks go left from outPos;
                    // each is drawn only if its segment overlaps the clip's horizontal range.
                    renderInnerTop = topLeft && (inPos < clip.Right && inPos + tickLength > clip.X);
                    renderInnerBottom = bottomRight && (outPos + 1 - tickLength < clip.Right && outPos + 1 > clip.X);
                    if (renderInnerTop || renderInnerBottom)
                    {
                        clipBottom = Math.Min(pixEnd, clip.Bottom);
                        drawnAt = int.MaxValue;
                        while (x < clipBottom)
                        {
                            iX = (int)(x < 0 ? x - 0.5f : x + 0.5f);
                            if (iX != drawnAt && iX >= top && iX < bottom)
                            {
                                if (renderInnerTop)
                                {
                                    Win32.MoveToEx(_hDC, inPos, iX, IntPtr.Zero);
                                    Win32.LineTo(_hDC, inPos + tickLength, iX);
                                }
                                if (renderInnerBottom)
                                {
                                    Win32.MoveToEx(_hDC, outPos, iX, IntPtr.Zero);
                                    Win32.LineTo(_hDC, outPos - tickLength, iX);
                                }
                            }
                            x += tickInterval;
                        }
                    }
                }
                b = topLeft && (inPos < clip.Right && inPos + endTickLength > clip.X);
                if (b)
                {
                    if (pixStart >= top && pixStart < bottom)
                    {
                        Win32.MoveToEx(_hDC, inPos, pixStart, IntPtr.Zero);
                        Win32.LineTo(_hDC, inPos + endTickLength, pixStart);
                    }
                    if (pixEnd >= top && pixEnd < bottom)
                    {
                        Win32.MoveToEx(_hDC, inPos, pixEnd, IntPtr.Zero);
                        Win32.LineTo(_hDC, inPos + endTickLength, pixEnd);
                    }
                }
                b = bottomRight && (outPos + 1 - endTickLength < clip.Right && outPos + 1 > clip.X);
                if (b)
                {
                    if (pixStart >= top && pixStart < bottom)
                    {
                        Win32.MoveToEx(_hDC, outPos, pixStart, IntPtr.Zero);
                        Win32.LineTo(_hDC, outPos - endTickLength, pixStart);
                    }
                    if (pixEnd >= top && pixEnd < bottom)
                    {
                        Win32.MoveToEx(_hDC, outPos, pixEnd, IntPtr.Zero);
                        Win32.LineTo(_hDC, outPos - endTickLength, pixEnd);
                    }
                }

                Win32.SelectObject(_hDC, hOldPen2);
                Win32.DeleteObject(hPen2);
            }
        }

        /// <summary>
        /// Draws a check indicator inside rect: a filled circle, a filled rectangle, or a tick line
        /// thickness pixels wide; other types draw nothing. The tick needs three points in
        /// polyBuffer.
        /// </summary>
        public void dcDrawCheckMark(Rectangle rect, Color color, CheckMarkType type, 
            int thickness, Win32.POINT[] polyBuffer)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            switch (type)
            {
                default:
                    break;
                case CheckMarkType.Circle:
                    IntPtr hBrush = Win32.CreateSolidBrush(Win32.Color2COLORREF(color));
                    IntPtr hOldBrush = Win32.SelectObject(_hDC, hBrush);
                    IntPtr hOldPen = Win32.SelectObject(_hDC, Win32.GetStockObject(Win32.StockObjects.NULL_PEN));
                    // With NULL_PEN the filled ellipse comes out a pixel short on the right and
                    // bottom, so those edges are passed one pixel further to fill rect.
                    Win32.Ellipse(_hDC, rect.Left, rect.Top, rect.Right + 1, rect.Bottom + 1);
                    Win32.SelectObject(_hDC, hOldBrush);
                    Win32.SelectObject(_hDC, hOldPen);
                    Win32.DeleteObject(hBrush);
                    break;
                case CheckMarkType.Rectangle:
                    IntPtr hBrush2 = Win32.CreateSolidBrush(Win32.Color2COLORREF(color));
                    _dcRect1.InitializeFrom(rect);
                    // FillRect takes the brush as an argument, so nothing has to be selected into
                    // the DC.
                    Win32.FillRect(_hDC, ref _dcRect1, hBrush2);
                    Win32.DeleteObject(hBrush2);
                    break;
                case CheckMarkType.Tick:
                    // From its corner the tick goes wcm right and down, then 1.5 * wcm right and
                    // up, spanning 2.5 * wcm across and 1.5 * wcm vertically. After room for the
                    // pen, the test picks the tighter side: the horizontal room, rect.Width -
                    // thickness, gives wcm as 2/5 of it, and the vertical room, rect.Height -
                    // thickness, gives 2/3 of it.
                    int width = rect.Height - thickness;
                    int height = rect.Width - thickness;
                    if (width > 0 && height > 0 && thickness > 0)
                    {
                        int wcm;
                        // Example: rect 20x16 with thickness 2 gives width 14 and height 18, and
                        // 70 > 54, so wcm is 7; the corner is (X+1, Y+6), followed by (X+8, Y+13)
                        // and (X+18, Y+3).
                        if (5 * width > 3 * height)
                        {
                            wcm = 2 * height / 5;
                        }
                        else
                        {
                            wcm = 2 * width / 3;
                        }
                        IntPtr hpenCheck = Win32.CreatePen((int)Win32.PenStyle.PS_SOLID,
                            thickness, Win32.Color2COLORREF(color));
                        IntPtr hOldPen2 = Win32.SelectObject(_hDC, hpenCheck);
                        // Centers the tick in rect: it spans 1.5 * wcm vertically with the corner
                        // wcm / 2 below its top, and 5 * wcm / 2 horizontally.
                        int yCorner = rect.Y + (rect.Height - wcm - wcm / 2) / 2 + wcm / 2;
                        int xCorner = rect.X + (rect.Width - 5 * wcm / 2) / 2;
                        Win32.MoveToEx(_hDC, xCorner, yCorner, IntPtr.Zero);
                        polyBuffer[0].X = xCorner;
                        polyBuffer[0].Y = yCorner;
                        polyBuffer[1].X = xCorner + wcm;
                        polyBuffer[1].Y = yCorner + wcm;
                        polyBuffer[2].X = xCorner + 2 * wcm + wcm / 2;
                        polyBuffer[2].Y = yCorner - wcm / 2;
                        Win32.Polyline(_hDC, polyBuffer, 3);
                        Win32.SelectObject(_hDC, hOldPen2);
                        Win32.DeleteObject(hpenCheck);
                    }
                    break;
            }
        }

      
        /// <summary>
        /// Stretches rectSrc of hBitmap onto rectDst with AlphaBlend using
        /// Win32.BLENDFUNCTION.WithAlpha, after filling rectDst with backColor if its alpha is
        /// non-zero. The bitmap is selected into a memory DC made for this call, and that DC is
        /// deleted in finally; hBitmap itself is not deleted here.
        /// </summary>
        public void dcDrawImageAlphaBlend(IntPtr hBitmap, bool hasAlpha, 
            ref Rectangle rectDst, ref Rectangle rectSrc, Color backColor)
        {
            // The background fill leaves the DC's background color and mode changed.
            if (backColor.A != 0)
            {
                _dcRect1.InitializeFrom(rectDst);
                Win32.SetBkColor(_hDC,
                    Win32.Color2COLORREF(backColor));
                Win32.SetBkMode(_hDC, (int)Win32.BkMode.OPAQUE);
                Win32.ExtTextOut(_hDC, 0, 0, 6u, ref _dcRect1, null, 0, null);
            }

            IntPtr memoryDC = IntPtr.Zero;
            try
            {
                memoryDC = Win32.CreateCompatibleDC(_hDC);
                IntPtr selected = Win32.SelectObject(memoryDC, hBitmap);
                Win32.AlphaBlend(_hDC, rectDst.X, rectDst.Y, rectDst.Width, rectDst.Height,
                    memoryDC, rectSrc.X, rectSrc.Y, rectSrc.Width, rectSrc.Height,
                    Win32.BLENDFUNCTION.WithAlpha);
                // Deselecting the bitmap before DeleteDC leaves it free to be selected into
                // another DC later.
                Win32.SelectObject(memoryDC, selected);
            }
            finally
            {
                Win32.DeleteDC(memoryDC);
            }
        }

        /// <summary>
        /// Draws progress pixels of a bitmap along rectArea in three parts. The first cy pixels
        /// along the bar form the head cap and the last cy the tail cap; the middle cx - 2 * cy is
        /// stretched over the rest. Horizontal bars run from rectArea's start, and vertical bars
        /// grow up from its end, with source and destination spans mirrored. Each part is drawn
        /// only where it meets clip, and head and tail trim a clipped start one-to-one.
        /// </summary>
        public void dcSpanProgressImage(IntPtr hBitmap, bool hasAlpha, int bmpWidth, int bmpHeight,
            Orientation orientation, int progress, bool endCap,
            Rectangle rectArea, Rectangle clip)
        {
            if (progress == 0)
            {
                return;
            }

            // cx is the bitmap's length along the bar and cy its thickness across, which serves as
            // the first guess for the cap length.
            int cx, cy;
            if (orientation == Orientation.Horizontal)
            {
                cy = bmpHeight;
                cx = bmpWidth;
            }
            else
            {
                cy = bmpWidth;
                cx = bmpHeight;
            }

            Renderer.SpanT rectSpan = Renderer.SpanT.FromRect(ref rectArea, orientation);
            int start, end;
            // Caps are limited to half of the shorter of bitmap length and area length, so head
            // and tail never overlap.
            int length = Math.Min(cx, rectSpan.Length);
            if (cy*2 > length)
            {
                cy = length / 2;
            }
            if (endCap)
            {
                // With endCap, both caps follow the progress end. When progress is shorter than
                // two caps it is split between them: progress 15 with cy 10 gives end 7, start 8
                // and cy 7.
                if (cy * 2 > progress)
                {
                    end = progress / 2;
                    start = progress - end;
                    cy = end;
                }
                else
                {
                    start = end = cy;
                }
            }
            else
            {
                // Without endCap, the head is a full cap unless the area is two caps long or less,
                // in which case it takes half the area.
                if (rectSpan.Length > cy * 2)
                {
                    start = cy;
                }
                else
                {
                    start = end = rectSpan.Length / 2;
                }
                // The tail belongs to the end of the whole area and appears only when progress
                // comes within cy of it: area 100, cy 8 and progress 95 give end 3, while progress
                // 50 gives 0.
                if (rectSpan.Length - progress > cy)
                {
                    end = 0;
                }
                else
                {
                    end = cy - (rectSpan.Length - progress);
                }
            }
            // rect3 and rect2 start as the full bitmap and the area; each part's spans are written
            // into them with ApplyTo before drawing.
            Rectangle rect3 = new Rectangle(0, 0, bmpWidth, bmpHeight);
            Rectangle rect2 = rectArea;
            Renderer.SpanT clipSpan = Renderer.SpanT.FromRect(ref clip, orientation);

            // head
            Renderer.SpanT spanSrc = Renderer.SpanT.Zero;
            Renderer.SpanT spanDst = rectSpan;
            // Head: the destination starts at the area start, or ends at the area end for vertical
            // bars. The source starts at the bitmap start, or takes the bitmap's last start pixels
            // for vertical bars.
            if (start > 0)
            {
                start = Math.Min(start, progress);
                spanSrc.Length = spanDst.Length = start;
                if ( orientation == Orientation.Vertical )
                {
                    spanDst.Start = rectSpan.End - spanDst.Length;
                    spanSrc.Start = cx - start;
                }
                if ( clipSpan.Intersects(ref spanDst) )
                {   // draw non-clipped rectangle
                    // If clip starts inside the head, both spans lose the same delta at their
                    // start, which keeps the head unscaled. For example, a head of 10 at 100 with
                    // the clip at 104 becomes 6 pixels from 104, with the source advanced by 4.
                    if ( clipSpan.Start > spanDst.Start && clipSpan.Start < spanDst.End)
                    {   // clipped left
                        int delta = clipSpan.Start - spanDst.Start;
                        spanDst.Length -= delta;
                        spanSrc.Length -= delta;
                        spanDst.Start = clipSpan.Start;
                        spanSrc.Start += delta;
                    }
                    spanDst.ApplyTo(ref rect2, orientation);
                    spanSrc.ApplyTo(ref rect3, orientation);
                    dcDrawImageAlphaBlend(hBitmap, hasAlpha, ref rect2, ref rect3, Color.Empty);
                }
            }
            // body
            spanDst.Length = progress - start - end;
            // The body length is what progress leaves after head and tail. Example, horizontal:
            // bitmap 40x10, area 200, progress 120, endCap. Caps are 10 and the body is 100 at
            // area start + 10, fed by source 10..29 stretched fivefold; the tail source 30..39
            // goes at area start + 110.
            if (spanDst.Length > 0)
            {
                spanDst.Start = rectSpan.Start + start;
                if (orientation == Orientation.Vertical)
                {
                    spanDst.Start = rectSpan.End - spanDst.Length - start;
                }
                spanSrc.Start = start;
                spanSrc.Length = cx - 2 * cy;
                // Without endCap, a source longer than the destination is cropped rather than
                // squeezed. Vertical bars keep the source part toward the bitmap's end, which they
                // place at the bottom.
                if ( !endCap && spanSrc.Length > spanDst.Length )
                {
                    if ( orientation == Orientation.Vertical )
                    {
                        spanSrc.Start = spanSrc.Start + (spanSrc.Length - spanDst.Length);
                    }
                    spanSrc.Length = spanDst.Length;
                }
                // A zero source length is raised to 1 so AlphaBlend always has at least one source
                // pixel.
                if (spanSrc.Length == 0)
                {
                    spanSrc.Length = 1;
                }
                if (clipSpan.Intersects(ref spanDst))
                {   // draw non-clipped rectangle
                    spanDst.ApplyTo(ref rect2, orientation);
                    spanSrc.ApplyTo(ref rect3, orientation);
                    dcDrawImageAlphaBlend(hBitmap, hasAlpha, ref rect2, ref rect3, Color.Empty);
                }
            }           
            // tail
            if (end > 0)
            {
                // Tail: the source is the last cy pixels and the destination ends at the progress
                // end. For vertical bars the destination starts at rectSpan.End - progress, the
                // top of the filled part, and the source starts at 0 with endCap or at the area
                // length minus progress without it.
                spanSrc.Start = cx - cy;
                spanSrc.Length = spanDst.Length = end;
                spanDst.Start = rectSpan.Start + progress - end;
                if (orientation == Orientation.Vertical)
                {
                    spanDst.Start = rectSpan.End - spanDst.Start - spanDst.Length + rectSpan.Start;
                    spanSrc.Start = endCap ? 0 : rectSpan.Length - progress; 
                }
                if (clipSpan.Intersects(ref spanDst))
                {   // draw non-clipped rectangle
                    if (clipSpan.Start > spanDst.Start && clipSpan.Start < spanDst.End)
                    {   // clipped left
                        int delta = clipSpan.Start - spanDst.Start;
                        spanDst.Length -= delta;
                        spanSrc.Length -= delta;
                        spanDst.Start = clipSpan.Start;
                        spanSrc.Start += delta;
                    }
                    spanDst.ApplyTo(ref rect2, orientation);
                    spanSrc.ApplyTo(ref rect3, orientation);
                    dcDrawImageAlphaBlend(hBitmap, hasAlpha, ref rect2, ref rect3, Color.Empty);
                }
            }
        }

        /// <summary>
        /// Remembers, per item, the DC value that was current before the first change recorded
        /// since the last Restore. One bit of _validity per item marks which values are held.
        /// </summary>
        private struct RestoreState
        {
            private int _validity;

            private IntPtr _hOldPen;
            private IntPtr _hOldBrush;

            private uint _bkColor;
            private int _bkMode;

            /// <summary>
            /// Bit values used both in _validity and in the except mask given to Restore.
            /// </summary>
            const int OBJ_PEN = 1; // restore pen, if set
            const int OBJ_BRUSH = 2; // restore brush, if set
            const int OBJ_BKCOLOR = 4; // restore bk color, if set
            const int OBJ_BKMODE = 8; // restore bk mode, if set

            /// <summary>
            /// The current bit mask. Callers capture it before their own selections and pass it
            /// back to Restore as except.
            /// </summary>
            public int Validity
            {
                get 
                { 
                    return _validity; 
                }
            }

            /// <summary>
            /// Keeps only the first recorded pen; later calls while the bit is set are ignored, so
            /// the original survives nested selections.
            /// </summary>
            public void SetPen(IntPtr hPen)
            {
                if ((_validity & OBJ_PEN) == 0)
                {
                    _hOldPen = hPen;
                    _validity |= OBJ_PEN;
                }
            }

            public void SetBrush(IntPtr hBrush)
            {
                if ((_validity & OBJ_BRUSH) == 0)
                {
                    _hOldBrush = hBrush;
                    _validity |= OBJ_BRUSH;
                }
            }

            public void SetBkColor(uint bkColor)
            {
                if ((_validity & OBJ_BKCOLOR) == 0)
                {
                    _bkColor = bkColor;
                    _validity |= OBJ_BKCOLOR;
                }
            }

            public void SetBkMode(int bkMode)
            {
                if ((_validity & OBJ_BKMODE) == 0)
                {
                    _bkMode = bkMode;
                    _validity |= OBJ_BKMODE;
                }
            }

            /// <summary>
            /// Puts back every held item whose bit is not in except and clears that bit; bits in
            /// except stay held for a later Restore. Example: _validity 3 (pen and brush) with
            /// except 1 restores just the brush.
            /// </summary>
            public void Restore(IntPtr hDC, int except)
            {
                int turnOffValidity = _validity & ~except;
                if ((turnOffValidity & OBJ_PEN) != 0)
                {
                    Win32.SelectObject(hDC, _hOldPen);
                    _hOldPen = IntPtr.Zero;
                    _validity &= ~OBJ_PEN;
                }
                if ((turnOffValidity & OBJ_BRUSH) != 0)
                {
                    Win32.SelectObject(hDC, _hOldBrush);
                    _hOldBrush = IntPtr.Zero;
                    _validity &= ~OBJ_BRUSH;
                }
                if ((turnOffValidity & OBJ_BKCOLOR) != 0)
                {
                    Win32.SetBkColor(hDC, _bkColor);
                    _validity &= ~OBJ_BKCOLOR;
                }
                if ((turnOffValidity & OBJ_BKMODE) != 0)
                {
                    Win32.SetBkMode(hDC, _bkMode);
                    _validity &= ~OBJ_BKMODE;
                }
            }
        }
    }
}
