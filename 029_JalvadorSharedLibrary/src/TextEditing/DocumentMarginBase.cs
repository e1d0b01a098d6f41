/*
 * Base for narrow vertical margins beside an AvalonEdit text view; each maps the whole document
 * onto its height and paints a coloured bar per line feature. OnRender asks the subclass for a
 * brush per feature and converts document lines to visible lines when folded sections are
 * collapsed. It keeps the highest-ranked brush per line, and DrawLineFeatures then skips bars
 * whose pixel rows are already held by an equal or higher rank. Visual-line changes of the view
 * trigger a redraw, a double click scrolls the editor to the line at the clicked height, and
 * Dispose drops references and handlers.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
  public abstract class DocumentMarginBase : AbstractMargin, IWeakEventListener, IDisposable
  {
    /// <summary>
    /// The view whose VisualLinesChanged event is subscribed; it is kept so Dispose can detach from
    /// it.
    /// </summary>
    TextView _lastTextViewEventSource;
    TextEditorBase _textEditor;
    protected const int DefaultWidth = 4;

    //set sequence should be from lower priority values to higher
    public class LineBrushInfo
    {
      public readonly Brush Brush;
      public readonly int Rank;
      public LineBrushInfo(Brush b, int r)
      {
        Brush = b;
        Rank = r;
      }
      public static readonly LineBrushInfo Empty = new LineBrushInfo(null, int.MinValue);
    }

    /// <summary>
    /// One bar for one visible line: its rectangle in margin coordinates plus the winning brush,
    /// which OnRender may replace with a higher rank.
    /// </summary>
    public class DrawInfo
    {
      public DrawInfo(int line, Rect r)
      {
        Line = line;
        Rectangle = r;
      }
      public Rect Rectangle { get; }
      public LineBrushInfo BrushInfo { get; set; }
      public int Line { get; }
    }

    /// <summary>
    /// For each pixel row, records which DrawInfo claimed it during the current DrawLineFeatures
    /// pass; it is reallocated only when the rounded height changes.
    /// </summary>
    DrawInfo[] _drawedLines;

    protected abstract LineBrushInfo GetBrushForLine(LineFeature lineFeature);

    protected TextEditorBase TextEditor
    {
      get
      {
        return _textEditor;
      }
    }

    protected LineFeatureContainer LinesFeatures { get; private set; }

    public DocumentMarginBase(TextEditorBase textEditor, LineFeatureContainer lineFeature)
    {
      _textEditor = textEditor;
      this.TextView = textEditor.TextArea.TextView;
      LinesFeatures = lineFeature;
      this.Margin = new Thickness(0, 0, 0, 0);
      Width = DefaultWidth;
      PreviewMouseDown += DocumentMarginBase_PreviewMouseDown;
    }

    private void DocumentMarginBase_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var textView = TextView;
      // double click
      if (e.ClickCount == 2 && textView != null)
      {
        var renderSize = RenderSize;
        var cursor = e.GetPosition(this);
        var lineHeight = renderSize.Height / textView.Document.LineCount;
        var line = Math.Max(Convert.ToInt32(cursor.Y / lineHeight), 1);
        line = Math.Min(line, textView.Document.LineCount);

        TextEditor.ScrollToLine(line);
      }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      // Width is fixed at DefaultWidth; an infinite available height, as inside an unbounded
      // parent, measures as 0.
      return new Size(DefaultWidth, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
    }

    /// <summary>
    /// Returns null when folding is off or nothing is collapsed, so callers use document lines
    /// unchanged. Otherwise each collapsed section becomes a range from its start line number to
    /// its end line number.
    /// </summary>
    static LineNumberConverter GetDocumentLineToViewLineTransformation(TextEditorBase textEditor)
    {
      LineNumberConverter ret = null;
      if (textEditor.EnableFolding && textEditor.FoldingProvider?.CollapsedSections?.Any() == true)
      {
        ret = new LineNumberConverter();
        foreach (var section in textEditor.FoldingProvider.CollapsedSections)
        {
          ret.AddRange(
            textEditor.Document.GetLineByOffset(section.StartOffset).LineNumber,
            textEditor.Document.GetLineByOffset(section.EndOffset).LineNumber);
        }
      }
      return ret;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      var extentSize = RenderSize;

      // this.Background can't be used because it's also used for mouse hit testing.
      Brush bgBrush = (Brush)GetValue(System.Windows.Controls.Control.BackgroundProperty);
      drawingContext.DrawRectangle(bgBrush, null, new Rect(extentSize));

      var textView = this.TextView;
      // Without a view or any feature, only the background is drawn.
      if (textView == null || !LinesFeatures.HasFeatures)
        return;

      var lineToIndexConverter = GetDocumentLineToViewLineTransformation(TextEditor);
      var documentLines = lineToIndexConverter == null ? textView.Document.LineCount : lineToIndexConverter.CalculateCount(textView.Document.LineCount);
      // documentLines is the visible line count after folding, spread over the margin height; for
      // example, 600 px and 300 lines give 2 px per line.
      var lineHeight = extentSize.Height / documentLines;
      var rectHeight = Math.Max(lineHeight, 2);      //minimal height is 2 to get good signals also at files > 10000 lines
      var firstLine = textView.VisualLines.FirstOrDefault();   //limit rectHeigt to textview line height
      // Bars are capped at the editor's visual line height, and the spacing shrinks with them. For
      // example, 600 px and 20 lines give 30 px; with 15 px text lines this becomes 15, so the
      // bars cover only the top 300 px.
      if (firstLine != null && rectHeight > firstLine.Height)
      {
        rectHeight = firstLine.Height;
        lineHeight = rectHeight;
      }

      // get best brush depending on brushes and set rectangle positions
      var drawInfos = new Dictionary<int, DrawInfo>();
      // ToList snapshots the features before iterating.
      foreach (var lineFeature in LinesFeatures.Features.ToList())
      {
        var brushInfo = GetBrushForLine(lineFeature);
        if (brushInfo == LineBrushInfo.Empty)
          continue;
        var line = lineToIndexConverter == null ? lineFeature.Line : lineToIndexConverter.ConvertLine(lineFeature.Line);
        // DocumentLine are not updated when large conversion is done (e.g. joining two large files)
        // in XML this exception is handled, update DocumentLines may cause moving long operation to the GUI thread!.
        if (line > documentLines)
          return;
        // Keyed by document line; a second feature on the same line only replaces the brush when
        // its rank is higher.
        if (!drawInfos.TryGetValue(lineFeature.Line, out DrawInfo drawInfo))
        {
          var Y = (line - 1) * lineHeight;
          var rect = new Rect(extentSize);
          rect.Y = Y;
          rect.Height = rectHeight;
          rect.X = 0;
          rect.Width = DefaultWidth;
          drawInfo = new DrawInfo(line, rect);
          drawInfo.BrushInfo = brushInfo;
          drawInfos.Add(lineFeature.Line, drawInfo);
        }
        else
        {
          //line has more than one draw rectangle => decide which is the best and draw it
          if (drawInfo.BrushInfo.Rank < brushInfo.Rank)
            drawInfo.BrushInfo = brushInfo;
        }
      }

      DrawLineFeatures(drawingContext, drawInfos.Values);
    }

    /// <summary>
    /// For each bar, the rows run from its rounded top to its rounded bottom minus one, clipped to
    /// the margin height. The first row that is free or held by a lower rank is claimed, and the
    /// bar is drawn. Only that first row is recorded, and a bar whose rows are all held by an equal
    /// or higher rank is not drawn. Example: Y 4.0 and height 2 cover rows 4 and 5.
    /// </summary>
    private void DrawLineFeatures(DrawingContext drawingContext, IEnumerable<DrawInfo> drawInfos)
    {
      // The rounded margin height sets how many pixel rows the array has.
      var extendsHeightPixels = (int)Math.Round(RenderSize.Height, 0, MidpointRounding.AwayFromZero);
      if(_drawedLines?.Length != extendsHeightPixels)
        _drawedLines = new DrawInfo[extendsHeightPixels];
      foreach (var drawInfo in drawInfos)
      {
        if (drawInfo.Line < 0)  //it can happen on E*DX Editor that the line is -1. Ignore these markers to avoid exceptions and situations where this markers are displayed.
          continue;
        //draw only brushes with root height heigher tha drawed brushes
        //the idea is to draw corresponding brushes to the pixels and to update these pixels only when the rank is higher
        //=> the most important brushes are always drawed
        var startPixel = (int)Math.Round(drawInfo.Rectangle.Y, 0, MidpointRounding.ToEven);
        var endPixel = Math.Min((int)Math.Round(drawInfo.Rectangle.Y + drawInfo.Rectangle.Height, 0, MidpointRounding.ToEven), extendsHeightPixels) - 1;
        bool drawRectReallyNeeded = false;
        for(var curPixel = startPixel; curPixel <= endPixel; curPixel++)
        {
          ref var calculatedDrawInfo = ref _drawedLines[curPixel] ;
          if(null == calculatedDrawInfo || calculatedDrawInfo.BrushInfo.Rank < drawInfo.BrushInfo.Rank)
          {
            drawRectReallyNeeded = true;
            calculatedDrawInfo = drawInfo;
            break;
          }
        }
        if(drawRectReallyNeeded)
          drawingContext.DrawRectangle(drawInfo.BrushInfo.Brush, null, drawInfo.Rectangle);
      }
      // reset array to prevent memory leaks
      Array.Clear(_drawedLines, 0, _drawedLines.Length);
    }

    /// <summary>
    /// Moves the VisualLinesChanged handler from the old view to the new one, records the new view
    /// for Dispose, and redraws.
    /// </summary>
    protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView)
    {
      if (oldTextView != null)
      {
        oldTextView.VisualLinesChanged -= TextViewVisualLinesChanged;
      }
      base.OnTextViewChanged(oldTextView, newTextView);
      if (newTextView != null)
      {
        newTextView.VisualLinesChanged += TextViewVisualLinesChanged;
        this._lastTextViewEventSource = newTextView;
      }
      this.InvalidateVisual();
    }

    /// <summary>
    /// The default handles no weak event; returning false reports that to the WPF weak event
    /// manager. Subclasses may override it.
    /// </summary>
    protected virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      return false;
    }

    bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      return ReceiveWeakEvent(managerType, sender, e);
    }

    private void TextViewVisualLinesChanged(object sender, EventArgs e)
    {
      this.InvalidateVisual();
    }

    /// <summary>
    /// Clears the editor and container references, so TextEditor and LinesFeatures read null
    /// afterwards; the container itself is not disposed here.
    /// </summary>
    public virtual void Dispose()
    {
      _textEditor = null;
      LinesFeatures = null;
      PreviewMouseDown -= DocumentMarginBase_PreviewMouseDown;
      if (this._lastTextViewEventSource != null)
      {
        this._lastTextViewEventSource.VisualLinesChanged -= TextViewVisualLinesChanged;
        // Passing the old view as oldTextView reverses the base class's view subscription.
        base.OnTextViewChanged(_lastTextViewEventSource, null);
        _lastTextViewEventSource = null;
      }
    }

    /// <summary>
    /// Holds collapsed folding ranges as (start line, end line) in insertion order and maps
    /// document lines to visible lines by subtracting hidden lines. A new range removes any stored
    /// range inside it and is skipped when a stored range already contains it. Ranges that overlap
    /// without nesting are both kept.
    /// </summary>
    private class LineNumberConverter
    {
      List<Tuple<int, int>> _ranges = new List<Tuple<int, int>>();

      public void AddRange(int from, int to)
      {
        bool add = true;
        for (int i = _ranges.Count - 1; 0 <= i; i--)
        {
          var r = _ranges[i];
          if (from <= r.Item1 && r.Item2 <= to)
          {
            _ranges.RemoveAt(i);
          }
          else if (r.Item1 <= from && to <= r.Item2)
          {
            add = false;
            break;
          }
        }

        if (add)
          _ranges.Add(new Tuple<int, int>(from, to));
      }

      public int ConvertLine(int lineIdx)
      {
        var ret = lineIdx;
        if (ret < 2)
          return ret;

        foreach (var r in _ranges)
        {
          if (r.Item2 < lineIdx)
          {
            ret -= r.Item2 - r.Item1;
          }
          else if (r.Item1 <= lineIdx && lineIdx <= r.Item2)
          {
            ret -= Math.Min(lineIdx, r.Item2) - r.Item1;
            break;
          }
        }

        return ret;
      }

      /// <summary>
      /// Subtracts the hidden lines of every range; 100 lines with (5,10) and (20,25) give 90.
      /// </summary>
      public int CalculateCount(int count)
      {
        if (count < 2)
          return count;

        foreach (var r in _ranges)
        {
          count -= r.Item2 - r.Item1;
        }
        return count;
      }
    }

  }
}
