/*
 * Draws a list of entries, such as single-line text labels, into one bitmap, with an optional
 * rounded background and border. Entries stack vertically or in a horizontal row. Callers change
 * the entry list or the styling, which raises a write counter. Each entry keeps its own counter
 * too, and WriteID adds them all up. Update compares that total with the value from the last
 * redraw. If they differ, it copies the list under its lock, measures each entry, grows the bitmap
 * if needed, and draws the background and then each entry at its offset.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Jalvador.Lib3D.Model
{
    public class DrawImageWithDrawing : DrawImage
    {
        /// <summary>
        /// These defaults make text white with no visible background or border until a caller sets
        /// the colours.
        /// </summary>
        private static Color s_colorDefaultText = Color.White;
        private static Color s_colorDefaultBackground = Color.Transparent;
        private static Color s_colorDefaultBorder = Color.Transparent;

        public class DrawTextEntry : IDrawEntry
        {
            string _text;
            Font _font;
            /// <summary>
            /// NoWrap keeps each label on one line, and NoClip lets glyphs draw past the rectangle
            /// given to Draw.
            /// </summary>
            StringFormat _format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            float _margin;
            SolidBrush _brushText = new SolidBrush(s_colorDefaultText);
            protected int _writeID;

            /// <summary>
            /// Текст
            /// </summary>
            public string Text
            {
                get
                {
                    return _text;
                }
                set
                {
                    // Equal values return early, so the counter moves only on real changes and
                    // Update is not triggered for nothing.
                    if (_text == value)
                        return;

                    _text = value;
                    _writeID++;
                }
            }

            /// <summary>
            /// Шрифт надписи
            /// </summary>
            public Font Font
            {
                get
                {
                    return _font;
                }
                set
                {
                    if (this._font == value)
                        return;

                    this._font = value;
                    _writeID++;
                }
            }

            /// <summary>
            /// Выравнивание текста
            /// </summary>
            public StringAlignment TextAlignment
            {
                get
                {
                    return _format.Alignment;
                }
                set
                {
                    if (_format.Alignment == value)
                        return;

                    _format.Alignment = value;
                    _writeID++;
                }
            }

            /// <summary>
            /// Цвет текста
            /// </summary>
            public Color ClrText
            {
                get
                {
                    return _brushText.Color;
                }
                set
                {
                    if (_brushText.Color == value)
                        return;

                    _brushText.Color = value;
                    _writeID++;
                }
            }

            /// <summary>
            /// Отступ от краев поля
            /// </summary>
            public float Margin
            {
                get
                {
                    return _margin;
                }
                set
                {
                    if (_margin == value)
                        return;

                    _margin = value;
                    _writeID++;
                }
            }

            /// <summary>
            /// Размер строки
            /// </summary>
            public SizeF Measure(Graphics g)
            {
                // An entry that cannot draw measures as empty, and Update skips empty sizes when
                // it sizes and places entries.
                if (!CanDraw)
                    return SizeF.Empty;

                // Measures from the origin with the same format used for drawing, so the measured
                // size matches the drawn text.
                return g.MeasureString(_text, _font, new PointF(), _format);
            }

            /// <summary>
            /// Рисование
            /// </summary>
            public void Draw(Graphics g, RectangleF rect)
            {
                if (!CanDraw)
                    return;

                // The anti-aliased grid-fit hint is applied only for this string and the caller's
                // hint is restored afterwards, so other drawing on the same Graphics is
                // unaffected.
                var oldHinting = g.TextRenderingHint;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.DrawString(_text, _font, _brushText, rect, _format);
                g.TextRenderingHint = oldHinting;
            }

            /// <summary>
            /// Доступна?
            /// </summary>
            public bool CanDraw
            {
                get
                {
                    // Needs both non-empty text and a font. Null or empty text, or a missing font,
                    // makes Measure return empty and Draw do nothing.
                    return !string.IsNullOrEmpty(_text) && _font != null;
                }
            }

            /// <summary>
            /// Инкремент записи (для кэширования)
            /// </summary>
            public int WriteID
            {
                get
                {
                    return _writeID;
                }
            }
        }

        /// <summary>
        /// Элемент чертежа
        /// </summary>
        public interface IDrawEntry
        {
            /// <summary>
            /// Отступ
            /// </summary>
            float Margin { get; }

            /// <summary>
            /// Размер строки
            /// </summary>
            SizeF Measure(Graphics g);

            /// <summary>
            /// Рисование
            /// </summary>
            void Draw(Graphics g, RectangleF rect);

            /// <summary>
            /// Доступна?
            /// </summary>
            bool CanDraw { get; }

            /// <summary>
            /// Инкремент записи (для кэширования)
            /// </summary>
            int WriteID { get; }
        }

        SolidBrush _brushBackground = new SolidBrush(s_colorDefaultBackground);
        Pen _penBorder = new Pen(s_colorDefaultBorder);
        List<IDrawEntry> _drawEntries = new List<IDrawEntry>();
        private float _rounding;
        /// <summary>
        /// Holds the WriteID value recorded after the last redraw. It starts at -1 so the first
        /// Update always runs.
        /// </summary>
        int _dataModifiedID = -1;
        private bool _stackHorizontally;

        /// <summary>
        /// These are snapshots of the entry list and their measured sizes, rebuilt by Update so the
        /// list lock does not have to be held while measuring and drawing.
        /// </summary>
        IDrawEntry[] _drawEntriesRefs;
        SizeF[] _drawEntriesSizes;

        /// <summary>
        /// Закругление
        /// </summary>
        public float Rounding
        {
            get
            {
                return _rounding;
            }
            set
            {
                if (_rounding == value)
                    return;

                _rounding = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Фон
        /// </summary>
        public Color ClrBackground
        {
            get
            {
                return _brushBackground.Color;
            }
            set
            {
                if (_brushBackground.Color == value)
                    return;

                _brushBackground.Color = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Рамка
        /// </summary>
        public Color ClrBorder
        {
            get
            {
                return _penBorder.Color;
            }
            set
            {
                if (_penBorder.Color == value)
                    return;

                _penBorder.Color = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Друг за другом в линию по горизонтали
        /// </summary>
        public bool StackHorizontally
        {
            get
            {
                return _stackHorizontally;
            }
            set
            {
                if (_stackHorizontally == value)
                    return;

                _stackHorizontally = value;
                _writeID++;
            }
        }

        /// <summary>
        /// Убирает все элементы с чертежа
        /// </summary>
        public void ClearDrawEntries()
        {
            // Each change to the list happens under the lock on the list itself, the same lock
            // WriteID and Update use.
            lock (_drawEntries)
                _drawEntries.Clear();

            _writeID++;
        }

        /// <summary>
        /// Устанавливает новую коллекцию элементов чертежа
        /// </summary>
        public void SetDrawEntries(IEnumerable<IDrawEntry> drawEntries)
        {
            lock (_drawEntries)
            {
                _drawEntries.Clear();

                // A null or empty sequence just leaves the list empty.
                if (drawEntries != null && drawEntries.Any())
                    _drawEntries.AddRange(drawEntries);
            }

            _writeID++;
        }

        /// <summary>
        /// Добавляет элемент на чертёж
        /// </summary>
        public void AddDrawEntry(IDrawEntry drawEntry)
        {
            lock (_drawEntries)
                _drawEntries.Add(drawEntry);

            _writeID++;
        }

        /// <summary>
        /// Удаляет элемент с чертежа
        /// </summary>
        public void RemoveDrawEntry(IDrawEntry drawEntry)
        {
            lock (_drawEntries)
                _drawEntries.Remove(drawEntry);

            _writeID++;
        }

        public override int WriteID
        {
            get
            {
                // The total is this object's own counter plus each entry's counter, so editing one
                // entry's text or colour changes the total even though the list itself did not
                // change.
                lock (_drawEntries)
                {
                    int w = _writeID;
                    if (_drawEntries.Count > 0)
                    {
                        foreach (var e in _drawEntries)
                            w += e.WriteID;
                    }

                    return w;
                }
            }
        }

        public override void Update()
        {
            int cntDrawEntries;

            lock (_drawEntries)
            {
                // Returns with nothing redrawn when the total is unchanged since the last redraw.
                if (WriteID == _dataModifiedID)
                    return;

                cntDrawEntries = _drawEntries.Count;
                // Resizing and then copying gives arrays the exact length of the list at this
                // moment, so entries added later wait for the next Update.
                Array.Resize(ref _drawEntriesRefs, cntDrawEntries);
                _drawEntries.CopyTo(_drawEntriesRefs);
                Array.Resize(ref _drawEntriesSizes, cntDrawEntries);
            }

            using (var l = new Lock(this))
            {
                if (!l.HasLock) // another lock holds the image; a later Update draws it
                    return;

                // Cleared first, so if drawing throws, the lock is left with no valid size.
                l.RealSize = SizeF.Empty;
                var bitmap = l.Image;
                // When there is no image yet, a 1x1 bitmap serves just to get a Graphics for
                // measuring. The size check below then replaces it.
                if (bitmap == null)
                    bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Graphics g = null;

                try
                {
                    g = Graphics.FromImage(bitmap);

                    Array.Resize(ref _drawEntriesSizes, cntDrawEntries);

                    // Измеряем размер изображения
                    SizeF r = SizeF.Empty;
                    for (int i = 0; i < cntDrawEntries; i++)
                    {
                        var de = _drawEntriesRefs[i];
                        // The raw size is stored for the drawing pass. The margin is added only to
                        // the running total. Example, vertical stacking with margin 2: entries
                        // 40x10 and 60x12 become 44x14 and 64x16, giving a total of 64x30.
                        var sz = _drawEntriesSizes[i] = de.Measure(g);

                        if (sz.IsEmpty)
                            continue;

                        sz.Width += 2 * de.Margin;
                        sz.Height += 2 * de.Margin;

                        if (_stackHorizontally)
                        {
                            r.Width += sz.Width;
                            r.Height = Math.Max(r.Height, sz.Height);
                        }
                        else
                        {
                            r.Width = Math.Max(r.Width, sz.Width);
                            r.Height += sz.Height;
                        }
                    }
                    // Adds a one-pixel frame on each side. Drawing starts at offset 1, so the
                    // 64x30 total from the example gives a 66x32 bitmap.
                    int w = ((int)Math.Ceiling(r.Width)) + 2, h = ((int)Math.Ceiling(r.Height)) + 2;

                    // Если изображение вдруг стало больше – нужно переделать
                    if (w > bitmap.Width || h > bitmap.Height)
                    {
                        g.Dispose();
                        bitmap.Dispose();

                        bitmap = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                        g = Graphics.FromImage(bitmap);
                    }

                    // The whole bitmap is cleared, including any area outside the current content,
                    // so nothing is left over from an earlier, larger drawing.
                    g.Clear(Color.Transparent);

                    // Made one pixel smaller than the bitmap so the border stroke on the right and
                    // bottom edges stays inside it.
                    var rectRes = new System.Drawing.RectangleF(0, 0, w - 1, h - 1);

                    var clrBrush = _brushBackground.Color;
                    // Alpha zero counts as switched off, so with the transparent defaults no path
                    // is built at all.
                    var bFill = clrBrush.A != 0;
                    var bBorder = _penBorder.Color.A != 0;
                    if (bFill || bBorder)
                    {
                        using (var path = GetRoundRectPath(rectRes, _rounding))
                        {
                            if (bFill)
                                g.FillPath(_brushBackground, path);

                            if (bBorder)
                                g.DrawPath(_penBorder, path);
                        }
                    }

                    // Рисуем чертёж
                    float dx = 1f, dy = 1f;

                    for (int i = 0; i < cntDrawEntries; i++)
                    {
                        var de = _drawEntriesRefs[i];
                        var r2 = _drawEntriesSizes[i];
                        if (r2.IsEmpty)
                            continue;
                        var r3 = rectRes;
                        if (_stackHorizontally)
                        {
                            // Each entry's position is its running offset plus its margin, floored
                            // to whole pixels. In the vertical example, the first entry sits at
                            // (3,3) and the offset moves by floor(10+4)=14 to 15. The second entry
                            // then sits at y=17. The other dimension of the rectangle stays the
                            // full width (or height) of the frame.
                            r3.X = (float)Math.Floor(dx + de.Margin);
                            r3.Y = (float)Math.Floor(dy + de.Margin);
                            dx += r3.Width = (float)Math.Floor(r2.Width + 2 * de.Margin);
                        }
                        else
                        {
                            r3.X = (float)Math.Floor(dx + de.Margin);
                            r3.Y = (float)Math.Floor(dy + de.Margin);
                            dy += r3.Height = (float)Math.Floor(r2.Height + 2 * de.Margin);
                        }

                        de.Draw(g, r3);
                    }

                    // Hands the new or reused bitmap and its used size to the lock only after
                    // every entry has drawn.
                    l.Image = bitmap;
                    l.RealSize = new SizeF(w, h);
                }
                finally
                {
                    // Runs on every exit from the try, including an exception, so the Graphics is
                    // always released. The bitmap is not released here because the lock now holds
                    // it.
                    SharpDX.Utilities.Dispose(ref g);
                }
            }

            // Records the counter as drawn. When the lock was not obtained, the method returned
            // early, this line did not run, and the next Update tries again.
            _dataModifiedID = _writeID;
        }

        /// <summary>
        /// Builds a rectangle with corner arcs of the given diameter, or a plain rectangle when the
        /// diameter is zero or negative. Example: rect (0,0,99,19) with diameter 10 puts the right
        /// arcs at x=89 and the bottom arcs at y=9. Each arc sweeps 90 degrees, going clockwise
        /// from the top-left corner.
        /// </summary>
        private GraphicsPath GetRoundRectPath(RectangleF rect, float diameter)
        {
            var path = new GraphicsPath();

            if (diameter > 0)
            {
                float dl = rect.X;
                float dr = dl + rect.Width - diameter;
                float dt = rect.Y;
                float db = dt + rect.Height - diameter;

                path.AddArc(dl, dt, diameter, diameter, -180, 90); //лево верх
                path.AddArc(dr, dt, diameter, diameter, -90, 90); //право верх
                path.AddArc(dr, db, diameter, diameter, 0, 90); //право низ
                path.AddArc(dl, db, diameter, diameter, 90, 90); //лево низ
                path.CloseFigure();
            }
            else
                path.AddRectangle(rect);

            return path;
        }
    }
}
