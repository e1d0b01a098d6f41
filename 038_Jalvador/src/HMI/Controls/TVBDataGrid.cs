#if !COMPACT_FRAMEWORK
using System.Drawing.Imaging;
#endif
using System;
using System.Windows.Forms;
using Jalvador.HMI.Support;
using static Jalvador.HMI.Support.Win32;
using SolidBrush = System.Drawing.SolidBrush;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing.Design;
using Jalvador.HMIClient;
using System.Globalization;
using Jalvador.HMI.Controls.Rendering;
using Padding = Jalvador.HMI.Support.Padding;

namespace Jalvador.HMI.Controls
{
    public class TVBDataGrid : Control, IStylable, ICultureInfo, IGridCell
    {
        internal struct CellDataChangedEventArgs
        {
            private int _row;
            private int _column;

            public int Row { get { return _row; } }
            public int Column { get { return _column; } }

            public CellDataChangedEventArgs(int row, int column)
            {
                _row = row;
                _column = column;
            }
        }
        internal delegate void CellDataChangedDelegate(TVBDataGrid dg, ref CellDataChangedEventArgs args);

        private class RendererSD
        {
            private TVBDataGrid _control;
            private System.Drawing.Graphics _g;
            private System.Drawing.Font _font;
            private System.Drawing.Pen _penGridLine;
            private readonly System.Drawing.StringFormat _formatNoWrap =
                new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap | System.Drawing.StringFormatFlags.NoClip) { Trimming = System.Drawing.StringTrimming.Character };
            private SolidBrush _resizeBrush = new SolidBrush(Color.Black);
            public RendererSD(TVBDataGrid control)
            {
                _control = control;
            }
            public void PaintMe(ref Rectangle rectClip)
            {
                if (_penGridLine == null || _control._gridLineColor != _penGridLine.Color)
                    _penGridLine = new System.Drawing.Pen(_control._gridLineColor);
                _control.DrawCore(ref rectClip);
            }
            public void FillRectangle(RenderArea area, ref Rectangle rect)
            {
                FillRectangle(_control.BackColorFromRA(area), ref rect);
            }
            public void FillRectangle(Color color, ref Rectangle rect)
            {
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color))
                    _g.FillRectangle(brush, rect);
            }

            public void DrawGridLine(int x1, int y1, int x2, int y2)
            {
                _g.DrawLine(_penGridLine, x1, y1, x2, y2);
            }

            public void DrawString(string text, ContentLayout alignment, ref Padding padding, bool fillBackground, RenderArea area, ref System.Drawing.Rectangle rectArea, ref System.Drawing.Rectangle rectClip)
            {
                System.Drawing.Rectangle clippedRect = rectArea;
                clippedRect.Intersect(rectClip);
                if (clippedRect.IsEmpty)
                    return;
                if (fillBackground)
                    FillRectangle(area, ref clippedRect);
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(
                    rectArea.X + padding.Left, rectArea.Y + padding.Top,
                    Math.Max(0, rectArea.Width - (padding.Left + padding.Right)),
                    Math.Max(0, rectArea.Height - (padding.Top + padding.Bottom)));
                if (rect.IsEmpty)
                    return;
                System.Drawing.Rectangle rectDest = rect;
                int charactersFitted, linesFilled;
                System.Drawing.SizeF szF = _g.MeasureString(text ?? string.Empty, _font, rect.Size, _formatNoWrap, out charactersFitted, out linesFilled);
                rectDest.Width = (int)(szF.Width + 0.999f);
                rectDest.Height = (int)(szF.Height + 0.999f);
                if (alignment.IsLeft())
                    rectDest.X = rect.Left;
                else if (alignment.IsRight())
                    rectDest.X = (rect.Right - rectDest.Width);
                else
                    rectDest.X = ((rect.Left + rect.Right - rectDest.Width) / 2);
                if (alignment.IsTop())
                    rectDest.Y = rect.Top;
                else if (alignment.IsBottom())
                    rectDest.Y = (rect.Bottom - rectDest.Height);
                else
                    rectDest.Y = ((rect.Top + rect.Bottom - rectDest.Height) / 2);
                System.Drawing.Region origClipRegion = _g.Clip;
                rect.Intersect(rectClip);
                _g.Clip = new System.Drawing.Region(rect);
                using (System.Drawing.SolidBrush foreBrush = new System.Drawing.SolidBrush(_control.ForeColorFromRA(area)))
                {
                    _g.DrawString(text == null ? string.Empty : (charactersFitted < text.Length ? text.Substring(0, charactersFitted) : text), _font, foreBrush, rectDest, _formatNoWrap);
                }
                _g.Clip = origClipRegion;
            }

            public void DrawBitmap(System.Drawing.Bitmap bitmap, int srcX, int srcY, ref System.Drawing.Rectangle rectDest)
            {
                _g.DrawImage(bitmap, rectDest.X, rectDest.Y, new System.Drawing.Rectangle(srcX, srcY, rectDest.Width, rectDest.Height), System.Drawing.GraphicsUnit.Pixel);
            }
            public void DrawCanvasBitmap(CanvasBitmap bitmap, ref System.Drawing.Rectangle rectDest)
            {
                bitmap.DrawTo(_g, rectDest.X, rectDest.Y, rectDest.Width, rectDest.Height);
            }

            public void Use(System.Drawing.Graphics g)
            {
                _g = g;
            }
            public void Release()
            {
                _g = null;
            }
            public void SelectFont(System.Drawing.Font font)
            {
                _font = font;
            }
            public void ReleaseFont()
            {
                _font = null;
            }

        }

        private class RendererGDI
        {
            private TVBDataGrid _control;
            private System.Drawing.Graphics _g;
            private IntPtr _hdc;
            private GdiObject _hfont;
            private SelectGdiObject _hfontSel;

            public RendererGDI(TVBDataGrid control)
            {
                _control = control;
            }

            public void PaintMe(ref Rectangle rectClip)
            {
                using (Jalvador.HMI.Support.Win32.Pen penGridLine = new Jalvador.HMI.Support.Win32.Pen(0, 1, _control._gridLineColor))
                using (new SelectGdiObject(_hdc, penGridLine.Handle))
                    _control.DrawCore(ref rectClip);
            }
            public void FillRectangle(RenderArea area, ref Rectangle rect)
            {
                FillRectangle(_control.BackColorFromRA(area), ref rect);
            }
            public void FillRectangle(Color color, ref Rectangle rect)
            {
                RECT rectOp = new RECT(rect);
                uint bkColorOld = SetBkColor(_hdc, Color2COLORREF(color));
                TA flagsOld = SetTextAlign(_hdc, TA.NOUPDATECP);
                ExtTextOut(_hdc, rect.Left, rect.Top, (uint)(ETO.OPAQUE), ref rectOp, null, 0, null);
                SetTextAlign(_hdc, flagsOld);
                SetBkColor(_hdc, bkColorOld);
            }

            public void DrawGridLine(int x1, int y1, int x2, int y2)
            {
                MoveToEx(_hdc, x1, y1, IntPtr.Zero);
                if (x1 == x2)
                    LineTo(_hdc, x2, y1 < y2 ? y2 + 1 : y2 - 1); // GDI does not draw the final pixel, so correct it for vertical lines
                else if (y1 == y2)
                    LineTo(_hdc, x1 < x2 ? x2 + 1 : x2 - 1, y2); // GDI does not draw the final pixel, so correct it for horizontal lines
                else
                {
                    LineTo(_hdc, x2, y2);
                    SetPixel(_hdc, x2, y2, Color2COLORREF(_control._gridLineColor));
                }
            }

            public void DrawString(string text, ContentLayout alignment, ref Padding padding, bool fillBackground, RenderArea area, ref System.Drawing.Rectangle rectArea, ref System.Drawing.Rectangle rectClip)
            {
                System.Drawing.Rectangle rect = rectArea;
                rect.Intersect(rectClip);
                if (rect.IsEmpty)
                    return;
                RECT rectOp = new RECT(rect);
                Color bkColor = _control.BackColorFromRA(area);
                Color foreColor = _control.ForeColorFromRA(area);
                uint bkColorOld = fillBackground ? SetBkColor(_hdc, Color2COLORREF(bkColor)) : 0;
                int bkModeOld = fillBackground ? 0 : SetBkMode(_hdc, (int)BK.TRANSPARENT);
                if (!_control.Enabled)
                    foreColor = Utilities.BlendColors(foreColor, bkColor, 0.57f);
                uint foreColorOld = SetTextColor(_hdc, Color2COLORREF(foreColor));
                TA alignOption;
                int x, charactersFitted = 0;
                SIZE sz;
                if (!string.IsNullOrEmpty(text))
                    GetTextExtentExPoint(_hdc, text, text.Length, rectArea.Width - padding.Left - padding.Right, out charactersFitted, IntPtr.Zero, out sz);
                if (alignment.IsLeft())
                {
                    x = rectArea.Left + padding.Left;
                    alignOption = TA.NOUPDATECP;
                }
                else if (alignment.IsRight())
                {
                    x = rectArea.Right - padding.Right;
                    alignOption = TA.RIGHT;
                }
                else
                {
                    x = (rectArea.Left + rectArea.Right) / 2;
                    alignOption = TA.CENTER;
                }
                int y;
                if (alignment.IsTop())
                    y = rectArea.Top + padding.Top;
                else if (alignment.IsBottom())
                {
                    y = rectArea.Bottom - padding.Bottom;
                    alignOption |= TA.BOTTOM;
                }
                else
                {
                    int textHeight = _control.TextHeightFromRA(area);
                    y = (rectArea.Top + rectArea.Bottom - textHeight) / 2;
                }
                TA oldFlags = SetTextAlign(_hdc, alignOption);
                uint options = (uint)(ETO.CLIPPED | (fillBackground ? ETO.OPAQUE : 0));
                ExtTextOut(_hdc, x, y, options, ref rectOp, text, (uint)(text == null ? 0 : Math.Min(charactersFitted, text.Length)), null);
                SetTextAlign(_hdc, oldFlags);
                if (fillBackground)
                    SetBkColor(_hdc, bkColorOld);
                else
                    SetBkMode(_hdc, bkModeOld);
                SetTextColor(_hdc, foreColorOld);
            }

            public void DrawBitmap(System.Drawing.Bitmap bitmap, int srcX, int srcY, ref System.Drawing.Rectangle rectDest)
            {
                IntPtr hBitmap = IntPtr.Zero, hBitmapDC = IntPtr.Zero;
                try
                {
                    bool useLocalSurface;
                    hBitmap = ImageProvider.GetHBitmap(bitmap, false, out useLocalSurface);
                    System.Drawing.Rectangle rectSrc = new System.Drawing.Rectangle(srcX, srcY, rectDest.Width, rectDest.Height);
                    Renderer.DrawImageGDI(_hdc, ref rectDest, ref rectSrc, null, hBitmap, useLocalSurface);
                }
                finally
                {
                    if (hBitmapDC != IntPtr.Zero)
                        DeleteDC(hBitmapDC);
                }
            }
            public void DrawCanvasBitmap(CanvasBitmap bitmap, ref System.Drawing.Rectangle rectDest)
            {
                bool useLocalSurface = false;
                IntPtr hBitmapSrc = IntPtr.Zero;
                try
                {
                    hBitmapSrc = ImageProvider.CreateHbitmap(bitmap.Bitmap, ref useLocalSurface);
                    if (hBitmapSrc != IntPtr.Zero)
                    {
                        System.Drawing.Rectangle rectSrc = new System.Drawing.Rectangle(0, 0, rectDest.Width, rectDest.Height);
                        Renderer.DrawImageGDI(_hdc, ref rectDest, ref rectSrc, null, hBitmapSrc, useLocalSurface);
                    }
                }
                finally
                {
                    if (hBitmapSrc != IntPtr.Zero)
                        DeleteObject(hBitmapSrc);
                }
            }

            public void Use(System.Drawing.Graphics g)
            {
                _g = g;
                _hdc = g.GetHdc();
            }
            public void Release()
            {
                _g.ReleaseHdc(_hdc);
                _hdc = IntPtr.Zero;
            }
            public void SelectFont(System.Drawing.Font font)
            {
                _hfont = new GdiObject() { Handle = font.ToHfont() };
                _hfontSel = new SelectGdiObject(_hdc, _hfont.Handle);
            }
            public void ReleaseFont()
            {
                _hfontSel.Dispose();
                _hfontSel = null;
                _hfont.Dispose();
                _hfont = null;
            }
        }

        public enum RenderArea
        {
            Outside = -3,
            Caption = -2,
            Header = -1,
            BodyRow0 = 0
        }
        const int columnsPower = 16;
        const int maxRows = 1 << 16;
        const int maxColumns = 1 << 15;
        const int deltaSize = 10;

        TVBDataGridColumnBase[] _columns;
        [Description("Collection of data-grid columns."), DefaultValue(null)]
        public TVBDataGridColumnBase[] Columns
        {
            get { return _columns; }
            set
            {

                TVBDataGridColumnBase[] copyColumns = _columns;
                _columns = null;
                if (copyColumns != null)
                    foreach (TVBDataGridColumnBase column in copyColumns)
                        column.DetachDataGrid(this);
                if (value != null)
                    foreach (TVBDataGridColumnBase column in value)
                        if (column == null)
                            throw new ArgumentException("Expecting array of non-null column definitions");
                _columns = value;
                if (_rowCount < 0)
                    _lastEffectiveRowCount = -1;
                if (value != null)
                {
                    int index = 0;
                    foreach (TVBDataGridColumnBase column in value)
                        column.AttachDataGrid(this, index++);
                }
                if (_rowCount < 0)
                {
                    _lastEffectiveRowCount = -1;
                    OptionallyRaiseEffectiveRowCountChanged();
                }
                else
                    FixScrollOffsetAndInvalidate();
                if (ColumnsChanged != null)
                    ColumnsChanged(this, EventArgs.Empty);
            }
        }
        [Description("Event raised when collection of data-grid columns is changed.")]
        public event EventHandler ColumnsChanged;
        [Description("Number of defined data-grid columns.")]
        public int ColumnCount
        {
            get { TVBDataGridColumnBase[] columns = _columns; return columns == null ? 0 : columns.Length; }
        }

        bool _headerVisible = true;
        [Description("Visibility of column header."), DefaultValue(true)]
        public bool HeaderVisible
        {
            get { return _headerVisible; }
            set
            {
                if (_headerVisible != value)
                {
                    _headerVisible = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        int _headerHeight = -1;
        [DefaultValue(-1), Description("Height of column header in pixels or -1 to automatically adjust column header height based on header font size.")]
        public int HeaderHeight
        {
            get { return _headerHeight; }
            set
            {
                if (_headerHeight != value)
                {
                    _headerHeight = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        [Description("Effective header height in case HeaderHeight property is set to -1.")]
        public int EffectiveHeaderHeight
        {
            get { return (!_headerVisible) ? 0 : (_headerHeight < 0 ? _headerFontHeight + _contentPadding.Top + _contentPadding.Bottom : _headerHeight); }
        }
        public int EffectiveCaptionAndHeaderHeight
        {
            get { return EffectiveCaptionHeight + EffectiveHeaderHeight + 1; }
        }
        int _rowHeight = -1;
        [Description("Row height in pixels or -1 to automatically adjust row height based on font size."), DefaultValue(-1)]
        public int RowHeight
        {
            get { return _rowHeight; }
            set
            {
                if (_rowHeight != value)
                {
                    _rowHeight = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        [Description("Effective row height in case RowHeight property is set to -1 or ExpandRowsToFit is set to True.")]
        public float EffectiveRowHeight
        {
            get
            {
                float baseEffectiveHeight = (_rowHeight < 0 ? _rowFontHeight + _contentPadding.Top + _contentPadding.Bottom : _rowHeight);
                int effectiveRowCount = EffectiveRowCount;
                return (!_expandRowsToFit || effectiveRowCount <= 0) ? baseEffectiveHeight : Math.Max(baseEffectiveHeight, (float)(_viewportHeight - EffectiveHeaderHeight - 1) / (float)effectiveRowCount);
            }
        }
        bool _expandRowsToFit = false;
        [Description("Set to true to expand rows to fill entire control client area. If number of rows is too big to fit no expansion occurs and vertical scroll bar is displayed."), DefaultValue(false)]
        public bool ExpandRowsToFit
        {
            get { return _expandRowsToFit; }
            set
            {
                if (_expandRowsToFit != value)
                {
                    _expandRowsToFit = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        bool _expandRowsToRight = false;
        [Description("Set to true to expand rows to fill entire control client area. If number of rows is too big to fit no expansion occurs and vertical scroll bar is displayed."), DefaultValue(false)]
        public bool ExpandRowsToRight
        {
            get { return _expandRowsToRight; }
            set
            {
                if (_expandRowsToRight != value)
                {
                    _expandRowsToRight = value;
                    FixScrollOffsetAndInvalidate();
                    int borderThickness = _borderThickness;
                    int left = borderThickness + _scrollX + GetTotalWidth();
                    int top = borderThickness + EffectiveCaptionHeight;
                    int bottom = top + Math.Min(_scrollY + EffectiveHeaderHeight + 1 + GetBodyHeight(), _viewportHeight);
                    Rectangle rect = new Rectangle(left, top, borderThickness + _viewportWidth - left, bottom - top);
                    if (rect.Width > 0 && rect.Height > 0)
                        InvalidateWithSuspend(ref rect);
                }
            }
        }

        System.Drawing.Font _headerFont;
        [Description("Font used for the text in column headers.")]
        public System.Drawing.Font HeaderFont
        {
            get { return _headerFont; }
            set
            {
                if (_headerFont != value)
                {
                    _headerFont = value;
                    _headerFontHeight = GetFontHeight(value ?? this.Font);
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        int _headerFontHeight;

        [Description("Font used for the text in data-grid cells.")]
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                _rowFontHeight = GetFontHeight(value);
                if (_headerFont == null)
                    _headerFontHeight = _rowFontHeight;
                if (_captionFont == null)
                    _captionFontHeight = _rowFontHeight;
                FixScrollOffsetAndInvalidate();
            }
        }
        int _rowCount = -1;
        [DefaultValue(-1), Description("Number of displayed rows of data or use -1 to auto-detect the number of rows based on a column with maximum number of values.")]
        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                if (_rowCount != value)
                {
                    _rowCount = Math.Max(-1, value);
                    if (RowCountChanged != null)
                        RowCountChanged(this, EventArgs.Empty);
                    OptionallyRaiseEffectiveRowCountChanged();
                }
            }
        }
        [Description("Event raised when the number of displayed rows is changed.")]
        public event EventHandler RowCountChanged;

        int _rowFontHeight;
        int _lastEffectiveRowCount = -1;
        [Description("Effective number of displayed rows of data in case RowCount property is set to -1.")]
        public int EffectiveRowCount
        {
            get
            {
                if (_rowCount >= 0)
                    _lastEffectiveRowCount = _rowCount;
                else if (_lastEffectiveRowCount < 0)
                {
                    _lastEffectiveRowCount = 0;
                    TVBDataGridColumnBase[] columns = _columns;
                    if (columns != null)
                        for (int i = 0; i < columns.Length; i++)
                        {
                            TVBDataGridColumnBase column = columns[i];
                            int realValuesCount = column.RealValuesCount;
                            if (_lastEffectiveRowCount < realValuesCount)
                                _lastEffectiveRowCount = realValuesCount;
                        }
                }
                return _lastEffectiveRowCount;
            }
        }
        [Description("Event raised when the effective number of displayed rows is changed.")]
        public event EventHandler EffectiveRowCountChanged;

        public void OptionallyRaiseEffectiveRowCountChanged()
        {
            int prevEffectiveRowCount = _lastEffectiveRowCount;
            _lastEffectiveRowCount = -1;
            if (prevEffectiveRowCount != EffectiveRowCount)
            {
                if (EffectiveRowCountChanged != null)
                    EffectiveRowCountChanged(this, EventArgs.Empty);
                UpdatePerRowItems();
                FixScrollOffsetAndInvalidate();
            }
        }
        int _selectedRow = -1;
        [DefaultValue(-1), Description("Index of selected row or -1 if nothing is selected. Depending on current selection mode the selected row is displayed with different colors")]
        public int SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (_selectedRow != value)
                {
                    int oldRow = _selectedRow;
                    _selectedRow = value;
                    if (_raiseSelectedChangeEvents)
                    {
                        UpdateSelectedArea(oldRow, _selectedRow, _selectedColumn, _selectedColumn);
                        RaiseSelectedRowChanged();
                        RaiseSelectedCellChanged();
                    }
                }
            }
        }
        [Description("Event raised when selected row is changed")]
        public event EventHandler SelectedRowChanged;
        private void RaiseSelectedRowChanged()
        {
            var handler = SelectedRowChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        int _selectedColumn = -1;
        [DefaultValue(-1), Description("Selected column or -1 if no cell/column is selected. Depending on current selection mode the selected cell is displayed with different colors")]
        public int SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                if (_selectedColumn != value)
                {
                    int oldColumn = _selectedColumn;
                    _selectedColumn = value;
                    if (_raiseSelectedChangeEvents)
                    {
                        UpdateSelectedArea(_selectedRow, _selectedRow, oldColumn, _selectedColumn);
                        RaiseSelectedColumnChanged();
                        RaiseSelectedCellChanged();
                    }
                }
            }
        }
        [Description("Event raised when selected column is changed")]
        public event EventHandler SelectedColumnChanged;
        private void RaiseSelectedColumnChanged()
        {
            var handler = SelectedColumnChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        [Description("Event raised when selected cell is changed")]
        public event EventHandler SelectedCellChanged;
        private void RaiseSelectedCellChanged()
        {
            var handler = SelectedCellChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        private void UpdateSelectedArea(int oldRow, int newRow, int oldColumn, int newColumn)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns != null && _selectionMode != TVBDataGridSelectionMode.None)
            {
                int rowCount = EffectiveRowCount;
                int columnCount = columns.Length;
                bool valid;
                Rectangle rectOld = Rectangle.Empty;
                switch (_selectionMode)
                {
                    case TVBDataGridSelectionMode.Cells:
                        if (oldColumn >= 0 && oldColumn < columnCount && oldRow >= 0 && oldRow < rowCount)
                            valid = CalcRectForCell(oldRow, oldColumn, out rectOld);
                        else
                            valid = false;
                        break;
                    case TVBDataGridSelectionMode.Columns:
                        if (oldColumn >= 0 && oldColumn < columnCount)
                            valid = CalcRectForColumn(oldColumn, out rectOld);
                        else
                            valid = false;
                        break;
                    case TVBDataGridSelectionMode.Rows:
                        if (oldRow >= 0 && oldRow < rowCount)
                            valid = CalcRectForRow(oldRow, out rectOld);
                        else
                            valid = false;
                        break;
                    default:
                        valid = false;
                        break;
                }

                bool validNew = false;
                Rectangle rectNew = Rectangle.Empty;
                switch (_selectionMode)
                {
                    case TVBDataGridSelectionMode.RowAndColumn:
                        CalcRectForBody(out rectNew);
                        validNew = true;
                        break;
                    case TVBDataGridSelectionMode.Cells:
                        if (newColumn >= 0 && newColumn < columnCount && newRow >= 0 && newRow < rowCount)
                            validNew = CalcRectForCell(newRow, newColumn, out rectNew);
                        break;
                    case TVBDataGridSelectionMode.Columns:
                        if (newColumn >= 0 && newColumn < columnCount)
                            validNew = CalcRectForColumn(newColumn, out rectNew);
                        break;
                    case TVBDataGridSelectionMode.Rows:
                        if (newRow >= 0 && newRow < rowCount)
                            validNew = CalcRectForRow(newRow, out rectNew);
                        break;
                }
                if (valid || validNew)
                {
                    using (Graphics g = CreateGraphics())
                    {
                        _renderer.Use(g);
                        if (valid)
                            _renderer.PaintMe(ref rectOld);
                        if (validNew)
                            _renderer.PaintMe(ref rectNew);
                        _renderer.Release();
                    }
                }
            }
        }
        public void SelectCell(int row, int column)
        {
            int oldRow = _selectedRow;
            int oldColumn = _selectedColumn;
            if (oldRow != row || oldColumn != column)
            {
                try
                {
                    _raiseSelectedChangeEvents = false;
                    SelectedRow = row;
                    SelectedColumn = column;
                    UpdateSelectedArea(oldRow, row, oldColumn, column);
                    if (oldRow != row)
                        RaiseSelectedRowChanged();
                    if (oldColumn != column)
                        RaiseSelectedColumnChanged();
                    RaiseSelectedCellChanged();
                }
                finally
                {
                    _raiseSelectedChangeEvents = true;
                }
            }
        }

        TVBDataGridSelectionMode _selectionMode = TVBDataGridSelectionMode.Rows;
        [Description("Selection granularity of data-grid control - whole rows or individual cells"), DefaultValue(typeof(TVBDataGridSelectionMode), "Rows")]
        public TVBDataGridSelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                if (_selectionMode != value)
                {
                    _selectionMode = value;
                    if (_selectedRow >= 0 || _selectedColumn >= 0)
                        Invalidate();
                }
            }
        }
        string _captionText;
        [Description("Caption text to be displayed above the data grid columns")]
        public string CaptionText
        {
            get { return _captionText; }
            set
            {
                if (_captionText != value)
                {
                    _captionText = value;
                    Rectangle rect;
                    CalcRectForCaption(out rect);
                    Invalidate(rect);
                }
            }
        }
        ContentLayout _captionAlignment = ContentLayout.TopLeft;
        [Description("Alignment of caption text")]
        public ContentLayout CaptionAlignment
        {
            get { return _captionAlignment; }
            set
            {
                if (_captionAlignment != value)
                {
                    _captionAlignment = value;
                    Rectangle rect;
                    CalcRectForCaption(out rect);
                    Invalidate(rect);
                }
            }
        }
        Font _captionFont;
        int _captionFontHeight;
        [Description("Font used for caption text")]
        public Font CaptionFont
        {
            get { return _captionFont; }
            set
            {
                if (_captionFont != value)
                {
                    _captionFont = value;
                    _captionFontHeight = GetFontHeight(value ?? this.Font);
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        bool _captionVisible = true;
        [Description("Visibility of caption text area"), DefaultValue(true)]
        public bool CaptionVisible
        {
            get { return _captionVisible; }
            set
            {
                if (_captionVisible != value)
                {
                    _captionVisible = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        int _captionHeight = -1;
        [Description("Height in pixels of caption text area or -1 to automatically adjust the height based on caption font size."), DefaultValue(-1)]
        public int CaptionHeight
        {
            get { return _captionHeight; }
            set
            {
                if (_captionHeight != value)
                {
                    _captionHeight = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        [Description("Effective caption height in case CaptionHeight property is set to -1.")]
        public int EffectiveCaptionHeight
        {
            get { return (!_captionVisible) ? 0 : (_captionHeight < 0 ? _captionFontHeight + _contentPadding.Top + _contentPadding.Bottom : _captionHeight); }
        }
        int _borderThickness = 1;
        [Description("Thickness in pixels of the rectangular border area surrounding the whole data-grid control"), DefaultValue(1)]
        public int BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                if (_borderThickness != value)
                {
                    _borderThickness = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        [Description("Background color used for the empty area to the right and below the data rows and cells")]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                if (base.BackColor != value)
                {
                    base.BackColor = value;
                    Invalidate();
                }
            }
        }
        Color _borderColor = SystemColors.ControlDark;
        [DefaultValue(typeof(Color), "ControlDark"), Description("Color used for the border area surrounding data-grid control"), Category("Appearance")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                if (_borderColor != value)
                {
                    _borderColor = value;
                    Invalidate();
                }
            }
        }
        Color _gridLineColor = SystemColors.ControlDark;
        [Description("Color used for grid lines"), DefaultValue(typeof(Color), "ControlDark"), Category("Appearance")]
        public Color GridLineColor
        {
            get { return _gridLineColor; }
            set
            {
                if (_gridLineColor != value)
                {
                    _gridLineColor = value;
                    Invalidate();
                }
            }
        }
        Color _captionBackColor = SystemColors.ControlDarkDark;
        [DefaultValue(typeof(Color), "ControlDarkDark"), Description("Background color of caption text area"), Category("Appearance")]
        public Color CaptionBackColor
        {
            get { return _captionBackColor; }
            set
            {
                if (_captionBackColor != value)
                {
                    _captionBackColor = value;
                    if (_captionVisible)
                    {
                        Rectangle rect;
                        CalcRectForCaption(out rect);
                        Invalidate(rect);
                    }
                }
            }
        }
        Color _captionForeColor = SystemColors.ControlText;
        [DefaultValue(typeof(Color), "ControlText"), Description("Text foreground color of caption text area"), Category("Appearance")]
        public Color CaptionForeColor
        {
            get { return _captionForeColor; }
            set
            {
                if (_captionForeColor != value)
                {
                    _captionForeColor = value;
                    if (_captionVisible)
                    {
                        Rectangle rect;
                        CalcRectForCaption(out rect);
                        Invalidate(rect);
                    }
                }
            }
        }
        Color[] _rowBackColors = null;
        Color[] _rowForeColors = null;
        Color[][] _cellBackColors = null;
        Color[][] _cellForeColors = null;

        Color _headerBackColor = SystemColors.Control;
        [DefaultValue(typeof(Color), "Control"), Description("Background color of column header text area"), Category("Appearance")]
        public Color HeaderBackColor
        {
            get { return _headerBackColor; }
            set
            {
                if (_headerBackColor != value)
                {
                    _headerBackColor = value;
                    if (_headerVisible)
                    {
                        Rectangle rect;
                        CalcRectForHeaderRow(out rect);
                        Invalidate(rect);
                    }
                }
            }
        }
        Color _headerForeColor = SystemColors.ControlText;
        [DefaultValue(typeof(Color), "ControlText"), Description("Text foreground color of column header text area"), Category("Appearance")]
        public Color HeaderForeColor
        {
            get { return _headerForeColor; }
            set
            {
                if (_headerForeColor != value)
                {
                    _headerForeColor = value;
                    if (_headerVisible)
                    {
                        Rectangle rect;
                        CalcRectForHeaderRow(out rect);
                        Invalidate(rect);
                    }
                }
            }
        }
        Color _bodyBackColor = SystemColors.Window;
        [DefaultValue(typeof(Color), "Window"), Description("Background color for even rows of data"), Category("Appearance")]
        public Color BodyBackColor
        {
            get { return _bodyBackColor; }
            set
            {
                if (_bodyBackColor != value)
                {
                    _bodyBackColor = value;
                    Invalidate();
                }
            }
        }
        Color _bodyForeColor = SystemColors.WindowText;
        [DefaultValue(typeof(Color), "WindowText"), Description("Text foreground color for even rows of data"), Category("Appearance")]
        public Color BodyForeColor
        {
            get { return _bodyForeColor; }
            set
            {
                if (_bodyForeColor != value)
                {
                    _bodyForeColor = value;
                    Invalidate();
                }
            }
        }
        Color _bodyBackAlterColor = SystemColors.Window;
        [DefaultValue(typeof(Color), "Window"), Description("Background color for odd rows of data"), Category("Appearance")]
        public Color BodyBackAlterColor
        {
            get { return _bodyBackAlterColor; }
            set
            {
                if (_bodyBackAlterColor != value)
                {
                    _bodyBackAlterColor = value;
                    Invalidate();
                }
            }
        }
        Color _bodyForeAlterColor = SystemColors.WindowText;
        [DefaultValue(typeof(Color), "WindowText"), Description("Text foreground color for odd rows of data"), Category("Appearance")]
        public Color BodyForeAlterColor
        {
            get { return _bodyForeAlterColor; }
            set
            {
                if (_bodyForeAlterColor != value)
                {
                    _bodyForeAlterColor = value;
                    Invalidate();
                }
            }
        }
        Color _bodyBackSelColor = SystemColors.ActiveCaption;
        [DefaultValue(typeof(Color), "ActiveCaption"), Description("Background color for selected row or cell"), Category("Appearance")]
        public Color BodyBackSelColor
        {
            get { return _bodyBackSelColor; }
            set
            {
                if (_bodyBackSelColor != value)
                {
                    _bodyBackSelColor = value;
                    if (_selectedRow >= 0 || _selectedColumn >= 0)
                        Invalidate();
                }
            }
        }
        Color _bodyForeSelColor = SystemColors.ActiveCaptionText;
        [DefaultValue(typeof(Color), "ActiveCaptionText"), Description("Text foreground color for selected row or cell"), Category("Appearance")]
        public Color BodyForeSelColor
        {
            get { return _bodyForeSelColor; }
            set
            {
                if (_bodyForeSelColor != value)
                {
                    _bodyForeSelColor = value;
                    if (_selectedRow >= 0 || _selectedColumn >= 0)
                        Invalidate();
                }
            }
        }

        private CultureInfo _cultureInfo = null;
        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set
            {
                if (_cultureInfo != value)
                    _cultureInfo = value;
            }
        }

        Padding _contentPadding = new Padding(3, 0, 3, 0);
        [DefaultValue(typeof(Padding), "3,0,3,0"), Description("Four way padding offset in pixels applied to cell content")]
        public Padding ContentPadding
        {
            get { return _contentPadding; }
            set
            {
                if (!_contentPadding.Equals(ref value))
                {
                    _contentPadding = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        [Description("True to allow direct scrolling with a finger by pressing, holding and dragging over the data area of the control")]
        public bool ScrollWithFinger { get; set; }

        int _scrollThickness;
        [Description("Thickness in pixels of scroll bars"), DefaultValue(32)]
        public int ScrollThickness
        {
            get { return _scrollThickness; }
            set
            {
                if (_scrollThickness != value)
                {
                    int adjValue = Math.Max(1, value);
                    _scrollThickness = adjValue;
                    _hSBar.Size = adjValue;
                    _vSBar.Size = adjValue;
                    if (_hScrollVisibility != ScrollBarVisibility.Hidden || _vScrollVisibility != ScrollBarVisibility.Hidden)
                        FixScrollOffsetAndInvalidate();
                }
            }
        }
        int _scrollX;
        int _viewportWidth;
        int _viewportHeight;
        [Description("Horizontal scroll offset in pixels"), DefaultValue(0)]
        public int HScroll
        {
            get { return _hSBar.Scroll; }
            set
            {
                if (_hSBar.Scroll != value)
                    _hSBar.Scroll = value;
            }
        }
        [Description("Event raised when horizontal scroll offset is changed")]
        public event EventHandler HScrollChanged;
        [Description("Read-only property containing maximum possible horizontal scroll offset in pixels or 0 when the data content fits the client area")]
        public int HMaxScroll
        {
            get { return _hSBar.MaxScroll; }
        }
        [Description("Event raised when maximum horizontal scroll offset is changed")]
        public event EventHandler HMaxScrollChanged;
        private ScrollBarVisibility _hScrollVisibility = ScrollBarVisibility.Auto;
        [Description("Visibility of horizontal scroll bar"), DefaultValue(typeof(ScrollBarVisibility), "Auto")]
        public ScrollBarVisibility HScrollVisibility
        {
            get { return _hScrollVisibility; }
            set
            {
                if (_hScrollVisibility != value)
                {
                    _hScrollVisibility = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }

        int _scrollY;
        [Description("Vertical scroll offset in pixels"), DefaultValue(0)]
        public int VScroll
        {
            get { return _vSBar.Scroll; }
            set
            {
                if (_vSBar.Scroll != value)
                    _vSBar.Scroll = value;
            }
        }
        [Description("Event raised when vertical scroll offset is changed")]
        public event EventHandler VScrollChanged;
        [Description("Read-only property containing maximum possible vertical scroll offset in pixels or 0 when the data content fits the client area")]
        public int VMaxScroll
        {
            get { return _vSBar.MaxScroll; }
        }
        [Description("Event raised when maximum vertical scroll offset is changed")]
        public event EventHandler VMaxScrollChanged;
        private ScrollBarVisibility _vScrollVisibility = ScrollBarVisibility.Auto;
        [Description("Visibility of vertical scroll bar"), DefaultValue(typeof(ScrollBarVisibility), "Auto")]
        public ScrollBarVisibility VScrollVisibility
        {
            get { return _vScrollVisibility; }
            set
            {
                if (_vScrollVisibility != value)
                {
                    _vScrollVisibility = value;
                    FixScrollOffsetAndInvalidate();
                }
            }
        }
        string _execute;
        [Description("Allow execution of commands on the control by assigning the command text."), DefaultValue(null)]
        public string Execute
        {
            get { return _execute; }
            set
            {
                _execute = value;
                if (!string.IsNullOrEmpty(value) && !Program.DesignerMode)
                {
                    var executeHandler = Executed;
                    if (executeHandler != null)
                        executeHandler(this, value);
                }
            }
        }
        public delegate void ExecuteHandler(object sender, string executed);
        public event ExecuteHandler Executed;

        string _rowReadExpression;
        [Description("Expression evaluated to dynamically fetch a row of data"), DefaultValue(null)]
        public string RowReadExpression
        {
            get { return _rowReadExpression; }
            set
            {
                if (_rowReadExpression != value)
                {
                    _rowReadExpression = value;
                    if (RowReadExpressionChanged != null)
                        RowReadExpressionChanged(this, EventArgs.Empty);
                }
            }
        }
        [Description("Event raised when row read expression is changed")]
        public event EventHandler RowReadExpressionChanged;

        [Description("Event raised when row data changed")]
        public event EventHandler RowDataChanged;
        public void RaiseRowDataChanged()
        {
            if (RowDataChanged != null)
                RowDataChanged(this, EventArgs.Empty);
        }

        string _cellReadExpression;
        [Description("Expression evaluated to dynamically fetch cells of data individually"), DefaultValue(null)]
        public string CellReadExpression
        {
            get { return _cellReadExpression; }
            set
            {
                if (_cellReadExpression != value)
                {
                    _cellReadExpression = value;
                    if (CellReadExpressionChanged != null)
                        CellReadExpressionChanged(this, EventArgs.Empty);
                }
            }
        }
        [Description("Event raised when cell read expression is changed")]
        public event EventHandler CellReadExpressionChanged;

        [Description("Event raised when cell data is changed")]
        public event EventHandler CellDataChanged;
        internal event CellDataChangedDelegate CellDataChangedEx;
        internal void RaiseCellDataChanged(int row, int column)
        {
            if (CellDataChanged != null)
            {
                if (CellDataChangedEx != null)
                {
                    CellDataChangedEventArgs evtArg = new CellDataChangedEventArgs(row, column);
                    CellDataChangedEx(this, ref evtArg);
                }
                CellDataChanged(this, EventArgs.Empty);
            }
        }

        char _separator = ',';
        [Description("Character used separate per cell data values from per row data string"), DefaultValue(',')]
        public char Separator
        {
            get { return _separator; }
            set
            {
                if (_separator != value)
                {
                    _separator = value;
                    if (SeparatorChanged != null)
                        SeparatorChanged(this, EventArgs.Empty);
                }
            }
        }
        [Description("Event raised when separator character is changed")]
        public event EventHandler SeparatorChanged;

        public object this[int row, int column]
        {
            get
            {
                TVBDataGridColumnBase[] columns = _columns;
                return columns == null || column < 0 || column >= columns.Length || columns[column] == null || row < 0 ? null : columns[column][row];
            }
            set
            {
                TVBDataGridColumnBase[] columns = _columns;
                if (columns != null && column >= 0 && column < columns.Length && columns[column] != null && row >= 0)
                    columns[column][row] = value;
            }
        }
        public static RenderArea RenderAreaFromRowAndColumn(int row, int column)
        {
            if (row < 0 || row >= maxRows || column < 0 || column >= maxColumns)
                return RenderArea.Outside;
            return (RenderArea)(row | (column << columnsPower));
        }
        public static int RowFromRenderArea(RenderArea area)
        {
            int areaValue = (int)area;
            return areaValue < 0 ? -1 : areaValue & (maxRows - 1);
        }
        public static int ColumnFromRenderArea(RenderArea area)
        {
            int areaValue = (int)area;
            return areaValue < 0 ? -1 : areaValue >> columnsPower;
        }

        int _resizedColumn = -1;
        private bool _raiseSelectedChangeEvents = true;

        private RendererGDI _renderer;
        private ScrollBarArea _hSBar;
        private ScrollBarArea _vSBar;
        private SolidBrush _brushSBar;
        private int _suspendInvalidateCount;
        private Rectangle _suspendInvalidateRect;

        public TVBDataGrid()
        {
            _headerFontHeight = _rowFontHeight = GetFontHeight(Font);
            _brushSBar = new SolidBrush(SystemColors.ControlDark);
            _hSBar = new ScrollBarArea(_brushSBar, this) { Visible = true, ScrollChanged = OnHScrollChanged };
            _vSBar = new ScrollBarArea(_brushSBar, this) { Visible = true, Vertical = true, ScrollChanged = OnVScrollChanged };
            _vSBar.Size = _hSBar.Size = _scrollThickness = 32;
            this.ScrollWithFinger = true;
            SetStyle(ControlStyles.StandardClick, false);
            SetStyle(ControlStyles.StandardDoubleClick, false);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            _renderer = new RendererGDI(this);
            this.Resize += OnResize;
        }

        void OnResize(object sender, EventArgs e)
        {
            FixScrollOffsetAndInvalidate();
        }
        private int TextHeightFromRA(RenderArea area)
        {
            switch (area)
            {
                case RenderArea.Outside:
                case RenderArea.Caption:
                    return _captionFontHeight;
                case RenderArea.Header:
                    return _headerFontHeight;
                default:
                    if ((int)area >= 0)
                        return _rowFontHeight;
                    throw new ArgumentException("area");
            }
        }

        public Color BackColorFromRA(RenderArea area)
        {
            return ColorFromRA(area, ref _captionBackColor, ref _headerBackColor, ref this._bodyBackSelColor, ref _bodyBackColor, ref _bodyBackAlterColor, _rowBackColors, _cellBackColors);
        }

        public Color ForeColorFromRA(RenderArea area)
        {
            return ColorFromRA(area, ref _captionForeColor, ref _headerForeColor, ref this._bodyForeSelColor, ref _bodyForeColor, ref _bodyForeAlterColor, _rowForeColors, _cellForeColors);
        }

        private Color ColorFromRA(RenderArea area, ref Color captionColor, ref Color headerColor, ref Color selColor, ref Color bodyColor, ref Color bodyAlterColor, Color[] rowColors, Color[][] cellColors)
        {
            switch (area)
            {
                case RenderArea.Outside:
                    return this.BackColor;
                case RenderArea.Caption:
                    return captionColor;
                case RenderArea.Header:
                    return headerColor;
                default:
                    int row = RowFromRenderArea(area);
                    int column = ColumnFromRenderArea(area);
                    if (row >= 0)
                    {
                        Color rowSelColor = Color.Empty;
                        switch (this._selectionMode)
                        {
                            case TVBDataGridSelectionMode.Rows:
                                if (row == this._selectedRow)
                                    rowSelColor = selColor;
                                break;
                            case TVBDataGridSelectionMode.Columns:
                                if (column == this._selectedColumn)
                                    rowSelColor = selColor;
                                break;
                            case TVBDataGridSelectionMode.Cells:
                                if (row == this._selectedRow && column == this._selectedColumn)
                                    rowSelColor = selColor;
                                break;
                            case TVBDataGridSelectionMode.RowAndColumn:
                                if (row == this._selectedRow || column == this._selectedColumn)
                                    rowSelColor = selColor;
                                break;
                        }
                        if (rowSelColor.IsEmpty)
                        {
                            if (cellColors != null && row < cellColors.Length)
                            {
                                Color[] cellColorsPerRow = cellColors[row];
                                if (cellColorsPerRow != null && column < cellColorsPerRow.Length)
                                    rowSelColor = cellColorsPerRow[column];
                            }
                            if (rowSelColor.IsEmpty && rowColors != null && row < rowColors.Length)
                                rowSelColor = rowColors[row];
                        }
                        if (!rowSelColor.IsEmpty)
                            return rowSelColor;
                        return (row & 1) == 0 ? bodyColor : bodyAlterColor;
                    }
                    throw new ArgumentException("area");
            }
        }
        bool _inScrollMe = false;
        public void ScrollMe(int newOffX, int newOffY)
        {
            if (_inScrollMe)
                return;
            _inScrollMe = true;
            try
            {
                int ts = Environment.TickCount;
                int newOffXNOT = newOffX;
                int newOffYNOT = newOffY;
                int deltaX = newOffXNOT - _scrollX;
                int deltaY = newOffYNOT - _scrollY;
                if (deltaX != 0 || deltaY != 0)
                {
                    _scrollX = newOffXNOT;
                    _scrollY = newOffYNOT;
                    _hSBar.Scroll = -newOffXNOT;
                    _vSBar.Scroll = -newOffYNOT;
                    int viewportWidth = _viewportWidth;
                    int viewportHeight = _viewportHeight;
                    using (Graphics g = CreateGraphics())
                    {
                        if (Math.Abs(deltaX) > viewportWidth / 2 || Math.Abs(deltaY) > viewportHeight / 2)
                        {
                            int borderThickness = _borderThickness;
                            Rectangle rectClip = new Rectangle(borderThickness, borderThickness + EffectiveCaptionHeight, viewportWidth, viewportHeight);
                            _renderer.Use(g);
                            _renderer.PaintMe(ref rectClip);
                            _renderer.Release();
                        }
                        else
                            ScrollCore(deltaX, deltaY);
                    }
                }
            }
            finally
            {
                _inScrollMe = false;
            }
        }

        public void ScrollCore(int dx, int dy)
        {
            int borderThickness = _borderThickness;
            int captionHeight = EffectiveCaptionHeight;
            int viewportWidth = _viewportWidth;
            int viewportHeight = _viewportHeight;
            if (dx != 0)
            {
                RECT rect = new RECT(borderThickness, borderThickness + captionHeight, borderThickness + viewportWidth, borderThickness + captionHeight + viewportHeight);
                Jalvador.HMI.Support.Win32.ScrollWindowEx(this.Handle, dx, 0, ref rect, ref rect, IntPtr.Zero, IntPtr.Zero, SW.INVALIDATE | SW.ERASE);
            }
            if (dy != 0)
            {
                RECT rect = new RECT(borderThickness, borderThickness + EffectiveCaptionAndHeaderHeight, borderThickness + viewportWidth, borderThickness + captionHeight + viewportHeight);
                Jalvador.HMI.Support.Win32.ScrollWindowEx(this.Handle, 0, dy, ref rect, ref rect, IntPtr.Zero, IntPtr.Zero, SW.INVALIDATE | SW.ERASE);
            }
        }
        void OnHScrollChanged(object sender, EventArgs args)
        {
            int scroll = -_hSBar.Scroll;
            if (scroll != _scrollX)
                ScrollMe(scroll, _scrollY);
            var handler = HScrollChanged;
            if (handler != null)
                handler(this, args);
        }
        void OnVScrollChanged(object sender, EventArgs args)
        {
            int scroll = -_vSBar.Scroll;
            if (scroll != _scrollY)
                ScrollMe(_scrollX, scroll);
            var handler = VScrollChanged;
            if (handler != null)
                handler(this, args);
        }
        public void EnsureRowVisible(int row)
        {
            row = Math.Max(0, Math.Min(row, EffectiveRowCount - 1));
            if (row >= 0 && row < EffectiveRowCount)
            {
                int y1 = _scrollY + (int)((row) * EffectiveRowHeight + 0.5f);
                int y2 = _scrollY + (int)((row + 1) * EffectiveRowHeight + 0.5f);
                int heightBody = _viewportHeight - EffectiveHeaderHeight;
                int deltaY;
                if (y1 < 0)
                    deltaY = -y1;
                else if (y2 > heightBody)
                    deltaY = heightBody - y2;
                else
                    deltaY = 0;
                if (deltaY != 0)
                    ScrollMe(_scrollX, _scrollY + deltaY);
            }
        }
        public void EnsureCellVisible(int row, int column)
        {
            row = Math.Max(0, Math.Min(row, EffectiveRowCount - 1));
            column = Math.Max(0, Math.Min(column, ColumnCount - 1));
            Rectangle rectCell;
            if (CalcRectForCell(row, column, out rectCell))
            {
                Rectangle rectView = new Rectangle(_borderThickness, _borderThickness + EffectiveCaptionAndHeaderHeight, _viewportWidth, _viewportHeight - EffectiveHeaderHeight);
                int deltaXCorr, deltaYCorr;
                if (rectCell.Top < rectView.Top)
                    deltaYCorr = rectView.Top - rectCell.Top;
                else if (rectCell.Bottom > rectView.Bottom)
                    deltaYCorr = Math.Max(rectView.Top - rectCell.Top, rectView.Bottom - rectCell.Bottom);
                else
                    deltaYCorr = 0;
                if (rectCell.Left < rectView.Left)
                    deltaXCorr = rectView.Left - rectCell.Left;
                else if (rectCell.Right > rectView.Right)
                    deltaXCorr = Math.Max(rectView.Left - rectCell.Left, rectView.Right - rectCell.Right);
                else
                    deltaXCorr = 0;
                if (deltaXCorr != 0 || deltaYCorr != 0)
                    ScrollMe(Math.Min(Math.Max(_scrollX + deltaXCorr, _viewportWidth - GetTotalWidth()), 0), Math.Min(Math.Max(_scrollY + deltaYCorr, _viewportHeight - EffectiveHeaderHeight - GetBodyHeight()), 0));
            }
        }

        internal void InvalidateRow(int row)
        {
            Rectangle rectRow;
            if (_columns != null && CalcRectForRow(row, out rectRow))
                InvalidateWithSuspend(ref rectRow);
        }
        public void InvalidateColumn(TVBDataGridColumnBase column)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns != null)
            {
                int borderThickness = _borderThickness;
                int col;
                int columnCount = columns.Length;
                int left = borderThickness + _scrollX + 1;
                for (col = 0; col < columnCount; col++)
                {
                    TVBDataGridColumnBase curColumn = columns[col];
                    if (ReferenceEquals(curColumn, column))
                        break;
                    if (curColumn.Visible)
                        left += curColumn.EffectiveColumnWidth;
                }
                if (col == columnCount)
                    return;
                int right = column.EffectiveColumnWidth;
                Rectangle rect = new Rectangle(left, borderThickness + EffectiveCaptionHeight, right, _viewportHeight);
                InvalidateWithSuspend(ref rect);
            }
        }
        private delegate void FixScrollOffsetAndInvalidateDelegate(TVBDataGrid grid);
        private static FixScrollOffsetAndInvalidateDelegate s_FixScrollOffsetAndInvalidate = delegate(TVBDataGrid grid) { grid.FixScrollOffsetAndInvalidate(); };
        internal void SafeFixScrollOffsetAndInvalidate()
        {
            if (InvokeRequired)
                Invoke(s_FixScrollOffsetAndInvalidate, this);
            else
                this.FixScrollOffsetAndInvalidate();
        }
        internal void InvalidateCell(TVBDataGridColumnBase column, int row)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns != null)
            {
                int borderThickness = this._borderThickness;
                bool wasFound = false;
                int left = borderThickness + _scrollX + 1;
                for (int curColumn = 0, colCount = columns.Length; curColumn < colCount; curColumn++)
                {
                    TVBDataGridColumnBase curColumnDef = columns[curColumn];
                    if (ReferenceEquals(column, curColumnDef))
                    {
                        wasFound = true;
                        break;
                    }
                    if (curColumnDef.Visible)
                        left += curColumnDef.EffectiveColumnWidth;
                }
                if (wasFound)
                {
                    int top = borderThickness + this._scrollY + this.EffectiveCaptionAndHeaderHeight + (int)((row) * this.EffectiveRowHeight + 0.5f);
                    Rectangle rect = new Rectangle(left, top, column.EffectiveColumnWidth - (column.HasBorder ? 1 : 0), (int)(this.EffectiveRowHeight + 0.5f));
                    InvalidateWithSuspend(ref rect);
                }
            }
        }

        public void InvalidateWithSuspend(ref Rectangle rect)
        {
            if (_suspendInvalidateCount > 0)
            {
                if (_suspendInvalidateRect.IsEmpty)
                    _suspendInvalidateRect = rect;
                else
                    _suspendInvalidateRect = Rectangle.Union(_suspendInvalidateRect, rect);
            }
            else
                SafeInvalidate(ref rect);
        }

        private static InvalidateDelegate s_Invalidate = delegate(TVBDataGrid grid, Rectangle rect) { grid.Invalidate(rect); };
        private delegate void InvalidateDelegate(TVBDataGrid grid, Rectangle rect);
        private void SafeInvalidate(ref Rectangle rect)
        {
            if (this.InvokeRequired)
                Invoke(s_Invalidate, this, rect);
            else
                Invalidate(rect);
        }
        public void SuspendInvalidate()
        {
            if (_suspendInvalidateCount++ == 0)
                _suspendInvalidateRect = Rectangle.Empty;
        }
        public void ResumeInvalidate()
        {
            if (--_suspendInvalidateCount == 0 && !_suspendInvalidateRect.IsEmpty)
            {
                SafeInvalidate(ref _suspendInvalidateRect);
                _suspendInvalidateRect = Rectangle.Empty;
            }
        }
        internal void FixScrollOffsetAndInvalidate()
        {
            this.FixScrollOffsetAndInvalidateIfNeeded(true);
        }
        internal bool FixScrollOffsetAndInvalidateIfNeeded(bool forceInvalidate)
        {
            bool wasHSBVisible = _hSBar.Visible;
            bool wasVSBVisible = _vSBar.Visible;
            int prevScrollX = _scrollX;
            int prevScrollY = _scrollY;
            int prevViewportWidth = _viewportWidth;
            int prevViewportHeight = _viewportHeight;
            int totalWidth = GetTotalWidth();
            int bodyHeight = GetBodyHeight() + EffectiveHeaderHeight + 1;
            int borderThickness = _borderThickness;

            int grossClientWidth = ClientSize.Width - 2 * borderThickness;
            int grossClientHeight = ClientSize.Height - EffectiveCaptionHeight - 2 * borderThickness;
            if (_hScrollVisibility != ScrollBarVisibility.Auto)
            {
                _hSBar.Visible = _hScrollVisibility == ScrollBarVisibility.Visible;
                if (_hSBar.Visible)
                    grossClientHeight -= _hSBar.Size;
            }

            if (_vScrollVisibility != ScrollBarVisibility.Auto)
            {
                _vSBar.Visible = _vScrollVisibility == ScrollBarVisibility.Visible;
                if (_vSBar.Visible)
                    grossClientWidth -= _vSBar.Size;
            }

            if (_hScrollVisibility == ScrollBarVisibility.Auto && _vScrollVisibility != ScrollBarVisibility.Auto)
                _hSBar.Visible = (totalWidth > grossClientWidth);

            if (_hScrollVisibility != ScrollBarVisibility.Auto && _vScrollVisibility == ScrollBarVisibility.Auto)
                _vSBar.Visible = (bodyHeight > grossClientHeight);

            if (_hScrollVisibility == ScrollBarVisibility.Auto && _vScrollVisibility == ScrollBarVisibility.Auto)
            {
                if (totalWidth <= grossClientWidth - _vSBar.Size)
                {
                    _hSBar.Visible = false;
                    _vSBar.Visible = (bodyHeight > grossClientHeight);
                }
                else if (totalWidth > grossClientWidth)
                {
                    _hSBar.Visible = true;
                    _vSBar.Visible = (bodyHeight > (grossClientHeight - _hSBar.Size));
                }
                else
                    _hSBar.Visible = _vSBar.Visible = (bodyHeight > grossClientHeight);
            }

            _viewportWidth = ClientSize.Width - 2 * borderThickness;
            if (_vSBar.Visible)
                _viewportWidth = Math.Max(0, _viewportWidth - _vSBar.Size);
            _viewportHeight = ClientSize.Height - EffectiveCaptionHeight - 2 * borderThickness;
            if (_hSBar.Visible)
                _viewportHeight = Math.Max(0, _viewportHeight - _hSBar.Size);

            int hMaxScroll = Math.Min(_viewportWidth - totalWidth, 0);
            int vMaxScroll = Math.Min(_viewportHeight - bodyHeight, 0);
            if (_hSBar.MaxScroll != -hMaxScroll)
            {
                _hSBar.MaxScroll = -hMaxScroll;
                var value = HMaxScrollChanged;
                if (value != null)
                    value(this, EventArgs.Empty);
            }
            if (_vSBar.MaxScroll != -vMaxScroll)
            {
                _vSBar.MaxScroll = -vMaxScroll;
                var value = VMaxScrollChanged;
                if (value != null)
                    value(this, EventArgs.Empty);
            }
            _scrollX = Math.Max(hMaxScroll, _scrollX);
            _scrollY = Math.Max(vMaxScroll, _scrollY);
            if (_hSBar.Visible)
            {
                _hSBar.Scroll = -_scrollX;
                _hSBar.LineSize = _viewportWidth / deltaSize;
                _hSBar.PageSize = _viewportWidth;
            }
            if (_vSBar.Visible)
            {
                _vSBar.Scroll = -_scrollY;
                _vSBar.LineSize = (int)(EffectiveRowHeight + 0.5f);
                _vSBar.PageSize = (int)(Math.Max((_viewportHeight - EffectiveHeaderHeight) / EffectiveRowHeight, 1) * EffectiveRowHeight + 0.5f);
            }
            UpdateEffectiveColumnWidths();
            if (forceInvalidate
                || wasHSBVisible != _hSBar.Visible
                || wasVSBVisible != _vSBar.Visible
                || prevScrollX != _scrollX
                || prevScrollY != _scrollY
                || prevViewportWidth != _viewportWidth
                || prevViewportHeight != _viewportHeight
                )
            {
                Invalidate();
                return true;
            }
            return false;
        }

        private void UpdateEffectiveColumnWidths()
        {
            int columnCount = this.ColumnCount;
            if (columnCount <= 0)
                return;
            TVBDataGridColumnBase[] columns = Columns;
            short[] desiredWidths = new short[columnCount];
            short[] currentWidths = new short[columnCount];
            GridLayout.MinMax[] minMaxs = new GridLayout.MinMax[columnCount];
            bool columnWidhtNeedComputation = false;
            for (int col = 0; col < columnCount; col++)
            {
                TVBDataGridColumnBase column = columns[col];
                int curWidth = column.ColumnWidth;
                minMaxs[col] = new GridLayout.MinMax(column.MinColumnWidth, column.MaxColumnWidth);
                desiredWidths[col] = currentWidths[col] = (short)curWidth;
                if (curWidth < 0)
                {
                    columnWidhtNeedComputation = true;
                    if (curWidth == short.MinValue)
                        desiredWidths[col] = (short)column.PreferredWidth;
                }
            }
            if (columnWidhtNeedComputation)
            {
                const int borderThickness = 1;
                const int borderWidth = borderThickness;
                int availableWidth = _viewportWidth - borderWidth;
                GridLayout.calcDistribution(currentWidths, desiredWidths, minMaxs, availableWidth);
            }
            for (int col = 0; col < columnCount; col++)
                columns[col].EffectiveColumnWidth = desiredWidths[col];
        }

        static Padding _zeroPadding = new Padding(0, 0, 0, 0);
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            int ts = Environment.TickCount;
            Rectangle rectClip = pe.ClipRectangle;
            int borderThickness = _borderThickness;
            int captionHeight = EffectiveCaptionHeight;
            int viewportWidth = _viewportWidth;
            int viewportHeight = _viewportHeight;
            if (_hSBar.Visible)
            {
                Rectangle rect = new Rectangle(borderThickness, borderThickness, viewportWidth, ClientSize.Height - 2 * borderThickness);
                _hSBar.AdjustPosition(rect, false);
                if (rect.IntersectsWith(rectClip))
                    _hSBar.Draw(pe.Graphics, rectClip);
            }
            if (_vSBar.Visible)
            {
                Rectangle rect = new Rectangle(borderThickness, borderThickness + captionHeight, ClientSize.Width - 2 * borderThickness, viewportHeight);
                _vSBar.AdjustPosition(rect, false);
                if (rect.IntersectsWith(rectClip))
                    _vSBar.Draw(pe.Graphics, rectClip);
            }
            if (_vSBar.Visible && _hSBar.Visible)
            {
                Rectangle rect = new Rectangle(borderThickness + viewportWidth, borderThickness + captionHeight + viewportHeight, ClientSize.Width - 2 * borderThickness - viewportWidth, ClientSize.Height - 2 * borderThickness - viewportHeight - captionHeight);
                rect.Intersect(rectClip);
                if (!rect.IsEmpty)
                {
                    using (SolidBrush bkBrush = new SolidBrush(BackColor))
                        pe.Graphics.FillRectangle(bkBrush, rect);
                }
            }
            _renderer.Use(pe.Graphics);
            _renderer.PaintMe(ref rectClip);
            _renderer.Release();
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Color bkgColor = BackColor;
            if (bkgColor.A < 255 || (BorderThickness > 0 && BorderColor.A < 255))
                this.ParentEraseBackground(e);
        }
        public static void CalcBitmapRect(ContentLayout alignment, int bmpW, int bmpH, ref Rectangle inRect, ref Rectangle clipRect, out Rectangle outRect, out int bmpX, out int bmpY)
        {
            int destX;
            if (alignment.IsLeft())
                destX = inRect.Left;
            else if (alignment.IsRight())
                destX = inRect.Right - bmpW;
            else
                destX = (inRect.Left + inRect.Right - bmpW) / 2;
            int destY;
            if (alignment.IsTop())
                destY = inRect.Top;
            else if (alignment.IsBottom())
                destY = inRect.Bottom - bmpH;
            else
                destY = (inRect.Top + inRect.Bottom - bmpH) / 2;
            outRect = new Rectangle(destX, destY, bmpW, bmpH);
            outRect.Intersect(inRect);
            outRect.Intersect(clipRect);
            bmpX = outRect.Left - destX;
            bmpY = outRect.Top - destY;
        }
        public void DrawString(string text, ContentLayout alignment, bool fillBackground, RenderArea area, ref Rectangle rectArea, ref Rectangle rectClip)
        {
            _renderer.DrawString(text, alignment, ref _contentPadding, fillBackground, area, ref rectArea, ref rectClip);
        }
        public void DrawImageWithLabel(Bitmap bitmap, string label, ContentLayout alignment, RenderArea area, ref Rectangle rectArea, ref Rectangle rectClip)
        {
            Rectangle rectBk = rectArea;
            rectBk.Intersect(rectClip);
            // nothing to draw?
            if (rectBk.IsEmpty)
                return;
            // draw background
            _renderer.FillRectangle(area, ref rectBk);
            // no image or text to show?
            if (bitmap == null && string.IsNullOrEmpty(label))
                return;
            Padding pad = _contentPadding;
            Rectangle rectInner = new Rectangle(rectArea.X + pad.Left, rectArea.Y + pad.Top, Math.Max(0, rectArea.Width - (pad.Left + pad.Right)), Math.Max(0, rectArea.Height - (pad.Top + pad.Bottom)));
            if (rectInner.IsEmpty)
                return;
            if (bitmap != null)
            {
                Rectangle rect;
                int bmpX, bmpY;
                CalcBitmapRect(alignment, bitmap.Width, bitmap.Height, ref rectInner, ref rectClip, out rect, out bmpX, out bmpY);
                if (!rect.IsEmpty)
                    _renderer.DrawBitmap(bitmap, bmpX, bmpY, ref rect);
            }
            if (!string.IsNullOrEmpty(label))
            {
                if (bitmap != null)
                {
                    int bmpWidth = bitmap.Width;
                    if (alignment.IsLeft())
                    {
                        rectInner.X += bmpWidth + pad.Left;
                        rectInner.Width = Math.Max(0, rectInner.Width - bmpWidth - pad.Left);
                    }
                    else if (alignment.IsRight())
                        rectInner.Width = Math.Max(0, rectInner.Width - bmpWidth - pad.Right);
                    else
                    {
                        int bmpHeight = bitmap.Height;
                        if (alignment.IsTop())
                        {
                            rectInner.Y += bmpHeight + pad.Top;
                            rectInner.Height = Math.Max(0, rectInner.Height - bmpHeight - pad.Top);
                        }
                        else if (alignment.IsBottom())
                            rectInner.Height = Math.Max(0, rectInner.Height - bmpHeight - pad.Bottom);
                    }
                }
                if (!rectInner.IsEmpty)
                    _renderer.DrawString(label, alignment, ref _zeroPadding, false, area, ref rectInner, ref rectClip);
            }
        }
        public void DrawCanvasBitmap(CanvasBitmap bitmap, ref Rectangle rectClip)
        {
            _renderer.DrawCanvasBitmap(bitmap, ref rectClip);
        }
        private void DrawCore(ref Rectangle rectClipOrg)
        {
            Size size = ClientSize;
            int width = size.Width, height = size.Height;
            int viewportWidth_1 = _viewportWidth;
            int viewportHeight_1 = _viewportHeight;
            TVBDataGridColumnBase[] columns = _columns;
            int columnCount = columns == null ? 0 : columns.Length;
            int rowCount = this.EffectiveRowCount;
            int borderThickness = _borderThickness;
            float rowHeight = EffectiveRowHeight;
            int headerHeight = EffectiveHeaderHeight;
            int captionHeight = EffectiveCaptionHeight;
            int biasY = 1 + captionHeight + headerHeight;
            int totalWidth = GetTotalWidth();
            int totalHeightBody = (int)(rowCount * rowHeight + 0.5f);
            Rectangle rectClip = rectClipOrg;
            Rectangle rect = new Rectangle(borderThickness, borderThickness + captionHeight, _viewportWidth, _viewportHeight);
            rectClip.Intersect(rect);
            if (rectClip.IsEmpty)
                return;
            int left = borderThickness + _scrollX;
            int right = left + totalWidth;
            int top = borderThickness + _scrollY + biasY;
            int bottom = top + totalHeightBody;
            //
            // empty background to the right of data
            //
            if (!_expandRowsToRight)
            {
                if (right < borderThickness + viewportWidth_1)
                {
                    rect = new Rectangle(right, borderThickness + captionHeight, borderThickness + viewportWidth_1 - right, bottom + 1 - borderThickness - captionHeight);
                    if (rectClip.IntersectsWith(rect))
                    {
                        rect.Intersect(rectClip);
                        _renderer.FillRectangle(RenderArea.Outside, ref rect);
                    }
                }
            }
            //
            // empty background below data
            //
            if (bottom < borderThickness + viewportHeight_1 + captionHeight)
            {
                rect = new Rectangle(borderThickness, bottom, viewportWidth_1, borderThickness + viewportHeight_1 + captionHeight - bottom);
                if (rectClip.IntersectsWith(rect))
                {
                    rect.Intersect(rectClip);
                    _renderer.FillRectangle(RenderArea.Outside, ref rect);
                }
            }
            //
            // row background
            //
            if (rowHeight > 0)
            {
                Rectangle rectIntersectBody = rectClip;
                rectIntersectBody.Intersect(new Rectangle(borderThickness, borderThickness + biasY, viewportWidth_1, viewportHeight_1 - headerHeight));
                if (!rectIntersectBody.IsEmpty)
                {
                    Font font = Font;
                    if (font != null)
                        _renderer.SelectFont(font);
                    float curTop = top;
                    for (int row = 0; row < rowCount; row++)
                    {
                        if (curTop < borderThickness + viewportHeight_1 + captionHeight && (curTop + rowHeight) > borderThickness + biasY)
                        {
                            int curLeft = left;
                            if (columnCount > 0)
                            {
                                curLeft += 1;
                                for (int column = 0; column < columnCount; column++)
                                {
                                    TVBDataGridColumnBase curColumn = columns[column];
                                    if (curColumn.Visible)
                                    {
                                        Rectangle rectRowCell = new Rectangle(curLeft, (int)(curTop + 0.5f), curColumn.EffectiveColumnWidth - (curColumn.HasBorder ? 1 : 0), (int)(rowHeight + 0.5f));
                                        if (rectClip.IntersectsWith(rectRowCell))
                                            curColumn.DrawContent(row, column, ref rectRowCell, ref rectIntersectBody);
                                        curLeft += curColumn.EffectiveColumnWidth;
                                    }
                                }
                            }
                            if (_expandRowsToRight && curLeft < borderThickness + viewportWidth_1)
                            {
                                Rectangle rectRowExpanded = new Rectangle(curLeft, (int)(curTop + 0.5f), borderThickness + viewportWidth_1 - curLeft, (int)(rowHeight + 0.5f));
                                if (rectClip.IntersectsWith(rectRowExpanded))
                                    _renderer.FillRectangle(TVBDataGrid.RenderAreaFromRowAndColumn(row, 0x7FFF), ref rectRowExpanded);
                            }
                        }
                        curTop += rowHeight;
                    }
                    if (font != null)
                        _renderer.ReleaseFont();
                }
            }
            //
            // header text and background
            //
            if (headerHeight > 0)
            {
                int curLeft = left;
                if (columnCount > 0)
                {
                    curLeft += 1;
                    Font font = _headerFont ?? this.Font;
                    if (font != null)
                        _renderer.SelectFont(font);
                    for (int column = 0; column < columnCount; column++)
                    {
                        TVBDataGridColumnBase curColumn = columns[column];
                        if (curColumn.Visible)
                        {
                            Rectangle rectColumn = new Rectangle(curLeft, borderThickness + 1 + captionHeight, curColumn.EffectiveColumnWidth - (curColumn.HasBorder ? 1 : 0), headerHeight - 1);
                            if (rectClip.IntersectsWith(rectColumn))
                                _renderer.DrawString(curColumn.HeaderText, curColumn.ContentAlignment, ref _contentPadding, true, RenderArea.Header, ref rectColumn, ref rectClip);
                            curLeft += curColumn.EffectiveColumnWidth;
                        }
                    }
                    if (font != null)
                        _renderer.ReleaseFont();
                }
                if (_expandRowsToRight && curLeft < borderThickness + viewportWidth_1)
                {
                    Rectangle rectColumn = new Rectangle(curLeft, borderThickness + 1 + captionHeight, borderThickness + viewportWidth_1 - curLeft, headerHeight - 1);
                    if (rectClip.IntersectsWith(rectColumn))
                        _renderer.FillRectangle(RenderArea.Header, ref rectColumn);
                }
            }
            //
            // caption text and background
            //
            if (captionHeight > 0)
            {
                Font font = _captionFont ?? Font;
                if (font != null)
                    _renderer.SelectFont(font);
                Rectangle rectCaption = new Rectangle(borderThickness, borderThickness, width - 2 * borderThickness, captionHeight);
                if (rectClipOrg.IntersectsWith(rectCaption))
                    _renderer.DrawString(_captionText, _captionAlignment, ref _contentPadding, true, RenderArea.Caption, ref rectCaption, ref rectClipOrg);
                if (font != null)
                    _renderer.ReleaseFont();
            }
            //
            // draw in-grid vertical lines
            //
            int verticalBottom = Math.Min(bottom, rectClip.Bottom);
            int verticalRight = Math.Min(rectClip.Right, _expandRowsToRight ? viewportWidth_1 + borderThickness : right);
            if (viewportHeight_1 > 0)
            {
                int curLeft = left;
                int curTop = borderThickness + 1 + captionHeight;
                for (int column = 0; column < columnCount; column++)
                {
                    TVBDataGridColumnBase curColumn = columns[column];
                    if (curColumn.Visible)
                    {
                        curLeft += curColumn.EffectiveColumnWidth;
                        if (curColumn.HasBorder && curLeft >= borderThickness && curLeft < verticalRight)
                            _renderer.DrawGridLine(curLeft, curTop, curLeft, verticalBottom - 1);
                    }
                }
            }
            //
            // draw horizontal lines
            //
            int horizontalLeft = Math.Max(left, borderThickness);
            if (horizontalLeft < verticalRight)
            {
                if (viewportWidth_1 > 0)
                {
                    int rowTop1 = Math.Max(rectClip.Top, borderThickness + 1 + captionHeight + headerHeight);
                    float rowTop2 = top - 1;
                    for (int row = 0; row < rowCount; row++)
                    {
                        rowTop2 += rowHeight;
                        if (rowTop2 >= rowTop1 && rowTop2 < verticalBottom)
                        {
                            int rowTopInt = (int)(rowTop2 + 0.5f);
                            _renderer.DrawGridLine(horizontalLeft, rowTopInt, verticalRight - 1, rowTopInt);
                        }
                    }
                }
                if (viewportHeight_1 > 0)
                    _renderer.DrawGridLine(horizontalLeft, borderThickness + captionHeight, verticalRight - 1, borderThickness + captionHeight);
                if (viewportHeight_1 > headerHeight)
                    _renderer.DrawGridLine(horizontalLeft, borderThickness + captionHeight + headerHeight, verticalRight - 1, borderThickness + captionHeight + headerHeight);
                if (bottom == verticalBottom && viewportHeight_1 > 0)
                    _renderer.DrawGridLine(horizontalLeft, bottom - 1, verticalRight - 1, bottom - 1);
            }
            if (columnCount > 0 && left == horizontalLeft && viewportWidth_1 > 0)
                _renderer.DrawGridLine(left, borderThickness + 1 + captionHeight, left, verticalBottom - 1);
            if (right == verticalRight && viewportWidth_1 > 0)
                _renderer.DrawGridLine(right - 1, borderThickness + 1 + captionHeight, right - 1, verticalBottom - 1);
            rect = new Rectangle(0, 0, width, borderThickness);
            _renderer.FillRectangle(_borderColor, ref rect);
            rect.Y = height - borderThickness;
            _renderer.FillRectangle(_borderColor, ref rect);
            rect = new Rectangle(0, borderThickness, borderThickness, height - 2 * borderThickness);
            _renderer.FillRectangle(_borderColor, ref rect);
            rect.X = width - borderThickness;
            _renderer.FillRectangle(_borderColor, ref rect);
        }

        private bool _isScrollingByFinger;
        private bool _wasCellSelected;
        private int _minResizeX = 0;
        private int _resizeLastX = 0;
        int _scrollMinDelta = 0; // after this amount of dragging by finger, scrolling kicks in

        private int _startX, _startY;
        private int _lastX, _lastY;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_vSBar.Visible && _vSBar.OnMouseDown(this, e))
                return;
            if (_hSBar.Visible && _hSBar.OnMouseDown(this, e))
                return;
            if (Capture && e.Button == MouseButtons.Left)
            {
                _startX = _lastX = e.X;
                _startY = _lastY = e.Y;
                int captionHeight = EffectiveCaptionHeight;
                int headerHeight = EffectiveHeaderHeight;
                int borderThickness = _borderThickness;
                int headerCaptionHeight = borderThickness + EffectiveCaptionAndHeaderHeight;
                int mouseX = e.X;
                int mouseY = e.Y;
                int rowCount = EffectiveRowCount;
                float rowHeight = EffectiveRowHeight;
                if (mouseX >= borderThickness && mouseX < borderThickness + _viewportWidth)
                {
                    _isScrollingByFinger = false;
                    bool hitHeader = false;
                    if (mouseY > borderThickness + captionHeight && mouseY < ((headerHeight > 0 ? headerCaptionHeight : borderThickness + captionHeight + rowHeight)))
                    {
                        _resizedColumn = GetColumnTrackFromMousePos(mouseX);
                        if (_resizedColumn >= 0)
                        {
                            _minResizeX = GetColumnOffset(_resizedColumn);
                            _resizeLastX = e.X;
                            hitHeader = true;
                        }
                    }
                    int scrollOffsetX = borderThickness + _scrollX;
                    if (!hitHeader && mouseY >= headerCaptionHeight && mouseY < borderThickness + captionHeight + _viewportHeight && mouseX < scrollOffsetX + GetTotalWidth())
                    {
                        if (ScrollWithFinger)
                        {
                            _isScrollingByFinger = true;
                            _scrollMinDelta = deltaSize;
                        }

                        float scrollOffsetY = _scrollY + headerCaptionHeight;
                        for (int row = 0; row < rowCount; row++)
                        {
                            float bottom = scrollOffsetY + rowHeight;
                            if (mouseY >= scrollOffsetY && mouseY < bottom)
                            {
                                SelectCell(row, GetColumnFromMousePos(mouseX));
                                _wasCellSelected = true;
                                break;
                            }
                            scrollOffsetY = bottom;
                        }
                    }
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_vSBar.Visible && _vSBar.OnMouseMove(this, e))
                return;
            if (_hSBar.Visible && _hSBar.OnMouseMove(this, e))
                return;

            int deltaX = e.X - _lastX;
            int deltaY = e.Y - _lastY;
            if (Capture)
            {
                if (_isScrollingByFinger)
                {
                    int totalWidth = GetTotalWidth();
                    int totalHeightBody = GetBodyHeight();
                    int hMaxScroll = Math.Min(_viewportWidth - totalWidth, 0);
                    int vMaxScroll = Math.Min(_viewportHeight - totalHeightBody - EffectiveHeaderHeight - 1, 0);
                    int newScrollX = _scrollX;
                    if (Math.Abs(deltaX) > _scrollMinDelta)
                    {
                        if (hMaxScroll != 0 || (_scrollX < 0 && deltaX > 0))
                        {
                            newScrollX = Math.Max(Math.Min(_scrollX + deltaX, 0), hMaxScroll);
                            _lastX = e.X;
                        }
                    }
                    int newScrollY = _scrollY;
                    if (Math.Abs(deltaY) > _scrollMinDelta)
                    {
                        if (vMaxScroll != 0 || (_scrollY < 0 && deltaY > 0))
                        {
                            newScrollY = Math.Max(Math.Min(_scrollY + deltaY, 0), vMaxScroll);
                            _lastY = e.Y;
                        }
                    }
                    if (newScrollX != _scrollX || newScrollY != _scrollY)
                    {
                        ScrollMe(newScrollX, newScrollY);
                        _scrollMinDelta = 0;
                    }
                }
                else if (_resizedColumn >= 0 && _minResizeX < e.X)
                    ResizeColumnChange(e.X);
            }
            else
            {
                if (_resizedColumn >= 0 && _minResizeX < e.X)
                    ResizeColumnChange(e.X);

                _isScrollingByFinger = false;
                _wasCellSelected = false;
                _scrollMinDelta = 0;
                _resizedColumn = -1;
                _minResizeX = 0;
            }
            int borderThickness = _borderThickness;
            Cursor cursor = ((Capture && _resizedColumn >= 0) || (!Capture && (e.Y >= borderThickness + EffectiveCaptionHeight && e.Y < borderThickness + (EffectiveHeaderHeight > 0 ? EffectiveCaptionAndHeaderHeight : EffectiveCaptionHeight + EffectiveRowHeight)) && e.X >= borderThickness && e.X < borderThickness + _viewportWidth && GetColumnTrackFromMousePos(e.X) >= 0)) ? Cursors.SizeWE : Cursors.Default;
            Cursor.Current = cursor;
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_vSBar.Visible && _vSBar.OnMouseUp(this, e))
                return;
            if (_hSBar.Visible && _hSBar.OnMouseUp(this, e))
                return;
            int mouseX = e.X, mouseY = e.Y;
            if (e.Button == MouseButtons.Left)
            {
                if (Capture && !_isScrollingByFinger && _resizedColumn >= 0 && _minResizeX < e.X)
                    ResizeColumnChange(e.X);
                if (_wasCellSelected && e.Clicks == 1)
                {
                    if (!_isScrollingByFinger || _scrollMinDelta > 0)
                    {
                        int borderThickness = _borderThickness;
                        int headerHeight = EffectiveHeaderHeight;
                        int captionAndHeaderHeight = EffectiveCaptionAndHeaderHeight;
                        Rectangle rectBox = new Rectangle(borderThickness, borderThickness + captionAndHeaderHeight, _viewportWidth, Math.Max(_viewportHeight - headerHeight, 0));
                        Rectangle rectBody = new Rectangle(borderThickness + _scrollX, borderThickness + captionAndHeaderHeight + _scrollY, GetTotalWidth(), GetBodyHeight());
                        if (Rectangle.Intersect(rectBody, rectBox).Contains(e.X, e.Y))
                        {
                            OnClick(EventArgs.Empty);
                            var handler = CellClick;
                            if (handler != null)
                                handler(this, EventArgs.Empty);
                        }
                    }
                }
                _isScrollingByFinger = false;
                _wasCellSelected = false;
                _resizedColumn = -1;
                _scrollMinDelta = 0;
                _minResizeX = 0;
            }
        }

        private void ResizeColumnChange(int mouseX)
        {
            int borderThickness = _borderThickness;
            int deltaX = mouseX - _resizeLastX;
            _resizeLastX = mouseX;
            int colIndex = _resizedColumn;
            int oldRight = GetColumnOffset(colIndex + 1) - 1;
            _columns[colIndex].ColumnWidth = _columns[colIndex].EffectiveColumnWidth + deltaX;
            if (!FixScrollOffsetAndInvalidateIfNeeded(false))
            {
                if (_hSBar.Visible)
                {
                    int thickness = _scrollThickness;
                    Invalidate(new Rectangle(borderThickness, ClientSize.Height - borderThickness - thickness, _viewportWidth, thickness));
                }
            }
            int captionHeight = EffectiveCaptionHeight;
            RECT rect = new RECT(deltaX < 0 ? oldRight + deltaX : oldRight, borderThickness + captionHeight, borderThickness + _viewportWidth, borderThickness + captionHeight + _viewportHeight);
            Jalvador.HMI.Support.Win32.ScrollWindowEx(this.Handle, deltaX, 0, ref rect, ref rect, IntPtr.Zero, IntPtr.Zero, SW.ERASE | SW.INVALIDATE);
        }
        #region process mouse wheel for vertical scrolling
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!Capture)
            {
                int totalHeightBody = GetBodyHeight();
                int rowSizeInt = (int)(EffectiveRowHeight + 0.5f);
                int vMaxScroll = Math.Min(_viewportHeight - totalHeightBody - EffectiveHeaderHeight - 1, 0);
                if (vMaxScroll < 0)
                {
                    bool up = e.Delta > 0;
                    int deltaY = up ? rowSizeInt : -rowSizeInt;
                    int newScrollY = Math.Max(Math.Min(_scrollY + deltaY, 0), vMaxScroll);
                    if (newScrollY != _scrollY)
                        ScrollMe(_scrollX, newScrollY);
                }
            }
        }
        #endregion

        private int GetTotalWidth()
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null || columns.Length == 0)
                return 0;

            int totalWidth = 1;
            foreach (TVBDataGridColumnBase column in columns)
            {
                if (column.Visible)
                    totalWidth += column.EffectiveColumnWidth;
            }
            return totalWidth;
        }
        private int GetBodyHeight()
        {
            return (int)(EffectiveRowCount * EffectiveRowHeight + 0.5f);
        }
        private int GetColumnOffset(int col)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null)
                return 0;
            if (col > columns.Length)
                col = columns.Length;
            int left = _borderThickness + _scrollX + 1;
            for (int i = 0; i < col; i++)
            {
                TVBDataGridColumnBase column = columns[i];
                if (column.Visible)
                    left += column.EffectiveColumnWidth;
            }
            return left;
        }

        private int GetColumnFromMousePos(int mouseX)
        {
            TVBDataGridColumnBase[] columns = _columns;
            int columnCount = columns == null ? 0 : columns.Length;
            if (columnCount == 0)
                return -1;
            int resCol = -1;
            int left = _borderThickness + _scrollX + 1;
            for (int col = 0; col < columnCount; col++)
            {
                TVBDataGridColumnBase column = columns[col];
                if (column.Visible)
                {
                    int right = left + column.EffectiveColumnWidth;
                    if (left <= mouseX && mouseX < right)
                    {
                        resCol = col;
                        break;
                    }
                    left = right;
                }
            }
            return resCol;
        }

        private int GetColumnTrackFromMousePos(int mouseX)
        {
            int left = _borderThickness + _scrollX + 1;
            int minAbsDeltaX = int.MaxValue;
            int minCol = -1;

            TVBDataGridColumnBase[] columns = _columns;
            int columnCount = columns == null ? 0 : columns.Length;
            if (columnCount == 0)
                return -1;

            for (int col = 0; col < columnCount; col++)
            {
                TVBDataGridColumnBase column = columns[col];
                if (column.Visible)
                {
                    left += column.EffectiveColumnWidth;
                    if (column.CanResize)
                    {
                        int absDeltaX = Math.Abs(left - mouseX);
                        if (absDeltaX < deltaSize && absDeltaX < minAbsDeltaX)
                        {
                            minAbsDeltaX = absDeltaX;
                            minCol = col;
                        }
                    }
                }
            }
            return minCol;
        }

        private void CalcRectForCaption(out Rectangle rect)
        {
            int borderThickness = _borderThickness;
            rect = new Rectangle(borderThickness, borderThickness, this.ClientSize.Width - 2 * borderThickness, EffectiveCaptionHeight);
        }
        public void CalcRectForHeaderRow(out Rectangle rect)
        {
            int borderThickness = _borderThickness;
            rect = new Rectangle(borderThickness + _scrollX, borderThickness + EffectiveCaptionHeight + 1, this.GetTotalWidth(), EffectiveHeaderHeight);
        }
        public bool CalcRectForHeaderCell(int col, out Rectangle rect)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null || col < 0 || col >= columns.Length)
            {
                rect = Rectangle.Empty;
                return false;
            }
            int left = _borderThickness + _scrollX + 1;
            for (int curColumn = 0; curColumn < col; curColumn++)
            {
                TVBDataGridColumnBase column = columns[curColumn];
                if (column.Visible)
                    left += column.EffectiveColumnWidth;
            }
            rect = new Rectangle(left, EffectiveCaptionHeight + 1, columns[col].EffectiveColumnWidth, EffectiveHeaderHeight - 1);
            return true;
        }

        public bool CalcRectForCell(int row, int col, out Rectangle rect)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null || col < 0 || col >= columns.Length || row < 0 || row >= EffectiveRowCount)
            {
                rect = Rectangle.Empty;
                return false;
            }
            int borderThickness = _borderThickness; // border thickness
            int top = borderThickness + _scrollY + EffectiveCaptionAndHeaderHeight + (int)((row) * EffectiveRowHeight + 0.5f);    // caption height + header height
            int left = borderThickness + _scrollX + 1;  // start coordinates
            for (int curColumn = 0; curColumn < col; curColumn++)
            {
                TVBDataGridColumnBase column = columns[curColumn];
                if (column.Visible)
                    left += column.EffectiveColumnWidth;
            }
            rect = new Rectangle(left, top, columns[col].EffectiveColumnWidth - 1, (int)(EffectiveRowHeight + 0.5f));
            return true;
        }

        public bool CalcRectForColumn(int col, out Rectangle rect)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null || col < 0 || col >= columns.Length)
            {
                rect = Rectangle.Empty;
                return false;
            }
            int borderThickness = _borderThickness; // border thickness
            int top = borderThickness + _scrollY + EffectiveCaptionAndHeaderHeight;    // caption height + header height
            int left = borderThickness + _scrollX + 1;  // start coordinates
            for (int curColumn = 0; curColumn < col; curColumn++)
            {
                TVBDataGridColumnBase column = columns[curColumn];
                if (column.Visible)
                    left += column.EffectiveColumnWidth;
            }
            rect = new Rectangle(left, top, columns[col].EffectiveColumnWidth - 1, GetBodyHeight());
            return true;
        }

        public void CalcRectForBody(out Rectangle rect)
        {
            int borderThickness = _borderThickness;
            rect = new Rectangle(borderThickness + _scrollX + 1, borderThickness + _scrollY + EffectiveCaptionAndHeaderHeight, GetTotalWidth(), GetBodyHeight());
        }
        public bool IsCellInView(int row, int col)
        {
            Rectangle rect;
            return CalcRectForCell(row, col, out rect) && rect.IntersectsWith(new Rectangle(_borderThickness, _borderThickness + EffectiveCaptionAndHeaderHeight, _viewportWidth, _viewportHeight));
        }
        public bool IsColumnInView(TVBDataGridColumnBase column)
        {
            TVBDataGridColumnBase[] columns = _columns;
            if (columns == null)
                return false;
            if (!column.Visible)
                return false;
            int left = _scrollX + 1;
            for (int curColumn = 0; curColumn < columns.Length; curColumn++)
            {
                TVBDataGridColumnBase curColumnDef = columns[curColumn];
                if (curColumnDef.Visible)
                {
                    if (ReferenceEquals(column, curColumnDef))
                        return left < _viewportWidth && (left + curColumnDef.EffectiveColumnWidth >= 0);
                    left += curColumnDef.EffectiveColumnWidth;
                }
            }
            return false;
        }
        public bool IsRowInView(int row)
        {
            if (row < 0 || row >= EffectiveRowCount)
                return false;
            int headerHeight = EffectiveHeaderHeight + 1;
            float rowHeight = EffectiveRowHeight;
            float top = _scrollY + headerHeight + row * rowHeight;
            return top < _viewportHeight && (top + rowHeight > headerHeight);
        }
        public bool CalcRectForRow(int row, out Rectangle rect)
        {
            if (row < 0 || row >= EffectiveRowCount)
            {
                rect = Rectangle.Empty;
                return false;
            }
            int borderThickness = _borderThickness; // border thickness
            int top = borderThickness + _scrollY + EffectiveCaptionAndHeaderHeight + (int)((row) * EffectiveRowHeight + 0.5f);    // caption height + header height
            rect = new Rectangle(borderThickness + _scrollX, top, GetTotalWidth(), (int)(EffectiveRowHeight + 0.5f));
            return true;
        }
        private int GetFontHeight(Font font)
        {
            if (font == null)
                return 0;
            using (Graphics g = CreateGraphics())
                return (int)(Rendering.TextRenderHelper.MeasureText(g, "M", font).Height + 0.999f);
        }

        private void UpdatePerRowItems()
        {
            int rowCount = EffectiveRowCount;
            ExtendArrayIfNecessary(ref _rowBackColors, rowCount, false);
            ExtendArrayIfNecessary(ref _rowForeColors, rowCount, false);
            ExtendArrayIfNecessary(ref _cellBackColors, rowCount, false);
            ExtendArrayIfNecessary(ref _cellForeColors, rowCount, false);
        }
        static void ExtendArrayIfNecessary<T>(ref T[] array, int size, bool forceCreate)
        {
            if (array != null)
            {
                if (array.Length < size)
                {
                    T[] prevArray = array;
                    array = new T[size];
                    Array.Copy(prevArray, array, prevArray.Length);
                }
                return;
            }
            if (forceCreate)
                array = new T[size];
        }

        public void SetPerRowBackColor(int rowStart, int rowCount, ref Color backColor)
        {
            SetPerRowColor(ref _rowBackColors, rowStart, rowCount, ref backColor);
        }
        public void SetPerRowForeColor(int rowStart, int rowCount, ref Color foreColor)
        {
            SetPerRowColor(ref _rowForeColors, rowStart, rowCount, ref foreColor);
        }
        private void SetPerRowColor(ref Color[] array, int rowStart, int rowCount, ref Color color)
        {
            int rowNext = rowCount > 0 ? rowStart + rowCount : EffectiveRowCount;
            rowStart = Math.Max(0, rowStart);
            ExtendArrayIfNecessary(ref array, rowNext, !color.IsEmpty);

            if (array != null)
            {
                try
                {
                    SuspendInvalidate();
                    for (int row = rowStart; row < rowNext; row++)
                    {
                        if (array[row] != color)
                        {
                            array[row] = color;
                            Rectangle rectRow;
                            if (CalcRectForRow(row, out rectRow))
                                InvalidateWithSuspend(ref rectRow);
                        }
                    }
                }
                finally
                {
                    ResumeInvalidate();
                }
            }
        }
        public void ResetPerRowBackColors()
        {
            ResetPerRowColors(_rowBackColors);
        }
        public void ResetPerRowForeColors()
        {
            ResetPerRowColors(_rowForeColors);
        }
        private void ResetPerRowColors(Color[] colors)
        {
            if (colors != null)
            {
                try
                {
                    SuspendInvalidate();
                    for (int i = 0; i < colors.Length; i++)
                    {
                        if (!colors[i].IsEmpty)
                        {
                            colors[i] = Color.Empty;
                            Rectangle rectRow;
                            if (CalcRectForRow(i, out rectRow))
                                InvalidateWithSuspend(ref rectRow);
                        }
                    }
                }
                finally
                {
                    ResumeInvalidate();
                }
            }
        }
        public void SetPerCellBackColor(int rowStart, int rowCount, int columnStart, int columnCount, ref Color backColor)
        {
            SetPerCellColor(ref _cellBackColors, rowStart, rowCount, columnStart, columnCount, ref backColor);
        }
        public void SetPerCellForeColor(int rowStart, int rowCount, int columnStart, int columnCount, ref Color foreColor)
        {
            SetPerCellColor(ref _cellForeColors, rowStart, rowCount, columnStart, columnCount, ref foreColor);
        }
        private void SetPerCellColor(ref Color[][] array, int rowStart, int rowCount, int columnStart, int columnCount, ref Color color)
        {
            int rowNext = rowCount > 0 ? rowStart + rowCount : EffectiveRowCount;
            rowStart = Math.Max(0, rowStart);
            int columnNext = columnCount > 0 ? columnStart + columnCount : ColumnCount;
            columnStart = Math.Max(0, columnStart);
            try
            {
                SuspendInvalidate();
                bool isEmpty = color.IsEmpty;
                ExtendArrayIfNecessary(ref array, rowNext, !isEmpty);
                if (array != null)
                {
                    for (int row = rowStart; row < rowNext; row++)
                    {
                        ExtendArrayIfNecessary(ref array[row], columnNext, !isEmpty);
                        Color[] colors = array[row];
                        if (colors != null)
                        {
                            for (int column = columnStart; column < columnNext; column++)
                            {
                                if (colors[column] != color)
                                {
                                    colors[column] = color;
                                    Rectangle rectRow;
                                    if (CalcRectForRow(row, out rectRow))
                                        InvalidateWithSuspend(ref rectRow);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                ResumeInvalidate();
            }
        }
        public void ResetPerCellBackColors()
        {
            ResetPerCellColors(_cellBackColors);
        }
        public void ResetPerCellForeColors()
        {
            ResetPerCellColors(_cellForeColors);
        }
        private void ResetPerCellColors(Color[][] colors)
        {
            if (colors != null)
            {
                try
                {
                    SuspendInvalidate();
                    for (int i = 0; i < colors.Length; i++)
                    {
                        Color[] curColors = colors[i];
                        if (curColors != null)
                        {
                            for (int j = 0; j < curColors.Length; j++)
                            {
                                if (!curColors[j].IsEmpty)
                                {
                                    curColors[j] = Color.Empty;
                                    Rectangle rectCell;
                                    if (CalcRectForCell(i, j, out rectCell))
                                        InvalidateWithSuspend(ref rectCell);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ResumeInvalidate();
                }
            }
        }
        #region Custom display style ID and extensible styling
        string _customStyle;
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Description("Set/get the custom style ID.")]
        public virtual string CustomStyle
        {
            get { return _customStyle; }
            set
            {
                if (_customStyle != value)
                {
                    _customStyle = value;
                    ApplyStyle();
                    Invalidate();
                    OnCustomStyleChanged(value);
                }
            }
        }
        protected virtual void OnCustomStyleChanged(string style)
        {
            if (CustomStyleChanged != null)
                CustomStyleChanged(this, EventArgs.Empty);
        }
        [Description("Raised when CustomStyle property changed")]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public event EventHandler CustomStyleChanged;
        #region IStylable Members
        StyleProviderDelegate2 _styleProvider;
        public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
        {
            if (_styleProvider != styleProvider)
            {
                _styleProvider = styleProvider;
                if (_customStyle != null)
                    ApplyStyle();
            }
        }
        public StyleProviderDelegate2 StyleProvider
        {
            get { return _styleProvider; }
        }
        ulong _styledProperties;

        private void ApplyStyle()
        {
            if (_styleProvider != null)
                _styledProperties = _styleProvider(this, _customStyle, 0);
        }
        #endregion
        #endregion
        #region ICultureInfo Members
        public void SetCultureInfo(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        #endregion
        #region IGridCell Members
        [Category("Layout"), Description("Set/get the grid cell setting of this element. Used with GridLayout."), Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DefaultValue(typeof(CellLocation), "0,0,0,0")]
        public CellLocation GridCell
        {
            get
            {
                return _gridCell;
            }
            set
            {
                if (!(_gridCell.Equals(value)))
                {
                    _gridCell = value;
                    if (GridCellChanged != null)
                        GridCellChanged(this, EventArgs.Empty);
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }
        public event EventHandler GridCellChanged;
        private Jalvador.HMI.Support.CellLocation _gridCell;

        private Padding _margins = new Padding(0, 0, 0, 0);
        [Category("Layout"), Description("Set/get the magins within a grid cell. Used with GridLayout."), Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DefaultValue(typeof(Padding), "0,0,0,0")]
        public Padding Margins
        {
            get
            {
                return _margins;
            }
            set
            {
                if (!(_margins.Equals(value)))
                {
                    _margins = value;
                    if (MarginsChanged != null)
                        MarginsChanged(this, EventArgs.Empty);
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }
        public event EventHandler MarginsChanged;
        #endregion
        public Size BaseSize { get; set; }

        [Description("Event raised when user clicks on a cell")]
        public event EventHandler CellClick;
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Save the new size for later retrieval.
            if (!ControlHelper.IsParentPerformingLayout(this))
            {
                this.BaseSize = this.Size;
            }
        }
    }
}
