/*
 * Renders an ordered list of drawable entries, such as text, into a bitmap as one stacked label,
 * with an optional rounded background fill and border. Property setters and the entry-list methods
 * bump a counter, and WriteID folds every entry's own counter into it, so Update can skip work
 * when nothing changed. Update snapshots the entries under the list lock and measures them. It
 * grows the bitmap only when it is too small, paints the background and then each entry in turn,
 * and publishes the image and its used size through Lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using SharpDX;

using Jalvador.MathLib;
using Jalvador.Lib3D;
using Jalvador.SharedLibrary;

using Size = System.Drawing.Size;
using RectangleF = System.Drawing.RectangleF;
using BitmapPixelFormat = System.Drawing.Imaging.PixelFormat;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;
using StringFormat = System.Drawing.StringFormat;
using RectangleFDx = SharpDX.RectangleF;
using GraphicsPath = System.Drawing.Drawing2D.GraphicsPath;
using SizeF = System.Drawing.SizeF;
using StringTrim = System.Drawing.StringTrimming;
using Brush = System.Drawing.Brush;
using StringFormatFlags = System.Drawing.StringFormatFlags;
using StringAlignment = System.Drawing.StringAlignment;

namespace Jalvador.Lib3D.Model {
  public class DrawImageWithDrawing : DrawImage {

    /// <summary>
    /// One item in the stack. Measure returns SizeF.Empty for items to be skipped, Margin is added
    /// on every side, and WriteID is summed into the owner's WriteID so a change in it triggers a
    /// redraw.
    /// </summary>
    public interface IDrawEntry {

      float Margin { get; }
      SizeF Measure(System.Drawing.Graphics g);
      void Draw(System.Drawing.Graphics g, System.Drawing.RectangleF rect);
      bool CanDraw { get; }
      int WriteID { get; }


    }

    /// <summary>
    /// Text item whose setters return early on an equal value, so WriteID only moves on a real
    /// change. It measures and draws nothing until both text and font are set.
    /// </summary>
    public class DrawTextEntry : IDrawEntry {

      string _text = null;
      Font _font = null;
      SolidBrush _brushText = new SolidBrush(s_colorDefaultText);
      StringFormat _format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
      float _margin = 0f;
      protected int _writeID;

      public string Text { get => _text; set { if (_text == value) { return; } _text = value; _writeID++; } }
      public Font Font { get => _font; set { if (_font == value) { return; } _font = value; _writeID++; } }
      public StringAlignment TextAlignment { get => _format.Alignment; set { if (_format.Alignment == value) { return; } _format.Alignment = value; _writeID++; } }
      public System.Drawing.Color ClrText { get => _brushText.Color; set { if (_brushText.Color == value) { return; } _brushText.Color = value; _writeID++; } }
      public float Margin { get => _margin; set { if (_margin == value) { return; } _margin = value; _writeID++; } }

      public SizeF Measure(Graphics g) => !CanDraw ? SizeF.Empty : g.MeasureString(_text, _font, PointF.Empty, _format);

      public void Draw(Graphics g, RectangleF rect) {
        if (!CanDraw) { return; }
        // The hint is saved and restored so the shared Graphics keeps its setting for later
        // entries.
        var th = g.TextRenderingHint;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

        g.DrawString(_text, _font, _brushText, rect, _format);
        g.TextRenderingHint = th;
      }

      public bool CanDraw => !string.IsNullOrEmpty(_text) && _font != null;
      public int WriteID => _writeID;

    }


    float _rounding;
    public float Rounding { get => _rounding; set { if (_rounding == value) { return; } _rounding = value; _writeID++; } }
    SolidBrush _brushBackground = new SolidBrush(s_colorDefaultBackground);
    public System.Drawing.Color ClrBackground { get => _brushBackground.Color; set { if (_brushBackground.Color == value) { return; } _brushBackground.Color = value; _writeID++; } }
    static System.Drawing.Color s_colorDefaultText = System.Drawing.Color.White, s_colorDefaultBackground = System.Drawing.Color.Transparent, s_colorDefaultBorder = System.Drawing.Color.Transparent;
    Pen _penBorder = new Pen(s_colorDefaultBorder);
    public System.Drawing.Color ClrBorder { get => _penBorder.Color; set { if (_penBorder.Color == value) { return; } _penBorder.Color = value; _writeID++; } }

    List<IDrawEntry> _drawEntries = new List<IDrawEntry>();
    bool _stackHorizontally;
    public bool StackHorizontally { get => _stackHorizontally; set { if (_stackHorizontally == value) { return; } _stackHorizontally = value; _writeID++; } }

    public void ClearDrawEntries() { lock (_drawEntries) { _drawEntries.Clear(); } _writeID++; }
    public void SetDrawEntries(IEnumerable<IDrawEntry> drawEntries) {
      lock (_drawEntries) {
        _drawEntries.Clear();
        if (drawEntries != null && drawEntries.Any()) { _drawEntries.AddRange(drawEntries); }
      }
      _writeID++;
    }
    public void AddDrawEntry(IDrawEntry drawEntry) { lock (_drawEntries) { _drawEntries.Add(drawEntry); } _writeID++; }
    public void RemoveDrawEntry(IDrawEntry drawEntry) { lock (_drawEntries) { _drawEntries.Remove(drawEntry); } _writeID++; }


    /// <summary>
    /// Value of WriteID at the last completed render; -1 marks that none has happened yet.
    /// </summary>
    int _dataModifiedID = -1;
    /// <summary>
    /// Sum of the own counter and every entry's counter. An increment in any one of them changes
    /// the sum and so makes Update redraw.
    /// </summary>
    public override int WriteID { get { lock (_drawEntries) { int i = _writeID; if (_drawEntries.Count > 0) { foreach (var d in _drawEntries) { i += d.WriteID; } } return i; } } }

    /// <summary>
    /// Snapshot arrays are reused between Updates and resized to the entry count, so drawing runs
    /// without holding the list lock.
    /// </summary>
    IDrawEntry[] _drawEntriesRefs;
    SizeF[] _drawEntriesSizes;

    public override void Update() {
      int entriesCount;
      int writeID;
      lock (_drawEntries) {
        writeID = WriteID;
        if (writeID == _dataModifiedID) { return; }
        entriesCount = _drawEntries.Count;
        Array.Resize(ref _drawEntriesRefs, entriesCount);
        _drawEntries.CopyTo(_drawEntriesRefs);
        Array.Resize(ref _drawEntriesSizes, entriesCount);
      }

      using (var l = new Lock(this)) {
        if (!l.HasLock) { return; } // another lock holds the image; a later Update draws it
        l.RealSize = SizeF.Empty; // if drawing fails, the image will not be drawn as invalid
        var img = l.Image;
        if (img == null) { img = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb); }
        System.Drawing.Graphics g = null;
        try {

          g = Graphics.FromImage(img);

          Array.Resize(ref _drawEntriesSizes, entriesCount);
          var fs = SizeF.Empty;
          for (int i = 0; i < entriesCount; i++) {
            var entry = _drawEntriesRefs[i];
            // The array keeps the raw measure while the local copy gets the margins, and the
            // drawing loop adds them again. Example: vertical entries of 40x10 and 30x12 with
            // margin 2 become 44x14 and 34x16, giving fs of 44x30.
            var measure = _drawEntriesSizes[i] = entry.Measure(g);
            if (!measure.IsEmpty) {
              measure.Width += 2 * entry.Margin;
              measure.Height += 2 * entry.Margin;
              if (_stackHorizontally) { fs.Width += measure.Width; fs.Height = Math.Max(fs.Height, measure.Height); }
              else { fs.Width = Math.Max(fs.Width, measure.Width); fs.Height += measure.Height; }
            }
          }
          // Adds one pixel of padding on each side, so the example yields a 46x32 bitmap.
          int imgW = (int)Math.Ceiling(fs.Width) + 2, imgH = (int)Math.Ceiling(fs.Height) + 2;

          // The current bitmap, including the 1x1 placeholder, is reused when it is large enough
          // and replaced otherwise. It can therefore be bigger than the content; RealSize records
          // the part in use.
          if (imgW > img.Width || imgH > img.Height) {
            g.Dispose();
            img.Dispose();
            img = new Bitmap(imgW, imgH, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            g = Graphics.FromImage(img);
          }
          g.Clear(Color.Transparent);
          // One pixel short of the bitmap so the border pen stays inside it.
          var r = new RectangleF(0f, 0f, imgW - 1, imgH - 1);
          // Fully transparent colors skip building the path.
          bool backFill = _brushBackground.Color.A != 0, backBorder = _penBorder.Color.A != 0;
          if (backFill | backBorder) {
            using (var shape = GetRoundRectPath(r, _rounding)) {
              if (backFill) { g.FillPath(_brushBackground, shape); }
              if (backBorder) { g.DrawPath(_penBorder, shape); }
            }
          }
          // Drawing starts at 1,1 to match the padding. Each entry is offset by its margin and
          // advances the cursor along the stacking axis by its floored size plus both margins; the
          // other dimension keeps the full rectangle.
          float cx = 1, cy = 1;
          for (int i = 0; i < entriesCount; i++) {
            var entry = _drawEntriesRefs[i];
            var measure = _drawEntriesSizes[i];
            if (measure.IsEmpty) { continue; }
            var r1 = r;
            if (_stackHorizontally) {
              r1.X = (float)Math.Floor(cx + entry.Margin); r1.Y = (float)Math.Floor(cy + entry.Margin);
              cx += r1.Width = (float)Math.Floor(measure.Width + 2 * entry.Margin);
            } else {
              r1.X = (float)Math.Floor(cx + entry.Margin); r1.Y = (float)Math.Floor(cy + entry.Margin);
              cy += r1.Height = (float)Math.Floor(measure.Height + 2 * entry.Margin);
            }
            entry.Draw(g, r1);
          }
          l.Image = img;
          l.RealSize = new SizeF(imgW, imgH);
        } finally {
          Utilities.Dispose(ref g);
        }
      }
      // Set only after a completed draw. An early return for a held lock, or a thrown exception,
      // leaves it unchanged so the next Update tries again.
      _dataModifiedID = writeID;
    }
    /// <summary>
    /// Builds the outline from four quarter arcs of the given diameter, clockwise from top-left. A
    /// diameter of zero or less gives a plain rectangle. Rounding is passed in as this diameter.
    /// </summary>
    GraphicsPath GetRoundRectPath(RectangleF rect, float diameter) {
      var path = new GraphicsPath();
      if (diameter > 0) {
        float left = rect.X, right = left + rect.Width - diameter, top = rect.Y, bottom = top + rect.Height - diameter;
        path.AddArc(left, top, diameter, diameter, -180, 90);
        path.AddArc(right, top, diameter, diameter, -90, 90);
        path.AddArc(right, bottom, diameter, diameter, 0, 90);
        path.AddArc(left, bottom, diameter, diameter, 90, 90);
        path.CloseFigure();
      } else {
        path.AddRectangle(rect);
      }
      return path;
    }


  }
}
