/*
 * Paints the editor's text markers behind the text of an AvalonEdit view. Errors, warnings, long
 * variable names and non-ASCII spans get a zigzag underline in their own color. Runtime values get
 * a filled rectangle. Draw walks editor.TextMarkers in order: it skips markers above the view and
 * stops at the first one below it. For each remaining marker it finds the visual line with a
 * binary search and converts the line and column to view coordinates shifted by the scroll offset.
 * The runtime-value color is read once from the color scheme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Utils;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
	public class TextMarkerBackgroundDecorator : IBackgroundRenderer
	{
		TextEditorBase _editor;
		/// <summary>
		/// Read once, from the scheme entry or an opaque gray fallback, in the static constructor.
		/// </summary>
		private static readonly HighlightingColor _s_colorBackgroundRuntimeValue;
		private HighlightingColor _colorBackgroundRuntimeValue;

		static TextMarkerBackgroundDecorator()
		{
			HighlightingColor color = EditorColorScheme.Instance.GetColor("Common", "BackgroundRuntimeValues");
			if (color != null)
				_s_colorBackgroundRuntimeValue = color;
			else
			{
				_s_colorBackgroundRuntimeValue = new HighlightingColor();
				_s_colorBackgroundRuntimeValue.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 211, 211, 211));
			}
		}

		public TextMarkerBackgroundDecorator(TextEditorBase editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			// Each instance starts from the shared static color.
			_colorBackgroundRuntimeValue = _s_colorBackgroundRuntimeValue;
			this._editor = editor;
		}

		KnownLayer IBackgroundRenderer.Layer
		{
			get { return KnownLayer.Selection; }
		}

		void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
		{
			ReadOnlyCollection<VisualLine> visualLines = textView.VisualLines;
			if (visualLines.Count == 0)
				return;

			if (visualLines.Count > 0)
			{
				// Document line numbers of the first and last visual lines bound the marker walk.
				int viewStart = visualLines[0].FirstDocumentLine.LineNumber;
				int viewEnd = visualLines[visualLines.Count - 1].FirstDocumentLine.LineNumber;

				// Subtracting the scroll offset turns document-visual coordinates into coordinates
				// within the visible view.
				Vector offset = -textView.ScrollOffset;

				var editor = _editor;

				foreach (var lf in editor.TextMarkers)
				{
					int line = lf.Line;

					if (line < viewStart)
						continue;

					// This return ends all drawing, so markers must be sorted by line. A visible
					// marker listed after one below the view is not drawn.
					if (line > viewEnd)
						return; // stop marker drawing if we reach line out of screen area

					// The search covers every visual line, indexes 0 to Count-1.
					var l = GetVisualLineFor(lf, visualLines, 0, visualLines.Count - 1);
					if (l == null)
						continue;

					if (lf.Type == TextMarker.TextMarkerType.Error || lf.Type == TextMarker.TextMarkerType.Warning)
					{
						// These marker kinds shift the column by one, while runtime values at the
						// next branch do not. The span always covers Name.Length characters.
						var start = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + 1), VisualYPosition.LineTop);
						var end = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + lf.Name.Length + 1), VisualYPosition.LineTop);

						// The underline sits on the bottom edge of the visual line: VisualTop plus
						// Height.
						var startPoint = new Point(start.X + offset.X, offset.Y + l.VisualTop + l.Height);
						var endPoint = new Point(end.X + offset.X, offset.Y + l.VisualTop + l.Height);
						Brush brush = lf.Type == TextMarker.TextMarkerType.Error ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Green);

						brush.Freeze();
						var diff = 2.5;
						// One vertex per 2.5 units of width plus one, with at least 4. A width of
						// 20 gives 9 points, the last at start+20. A width of 3 gives 2, raised to
						// 4, so the zigzag runs 7.5 units.
						int count = Math.Max((int)((endPoint.X - startPoint.X) / diff) + 1, 4);


						StreamGeometry geometry = new StreamGeometry();

						using (StreamGeometryContext ctx = geometry.Open())
						{
							ctx.BeginFigure(startPoint, false, false);
							// The figure is open and unfilled, and only the polyline segments are
							// stroked. CreatePoints' first point equals startPoint.
							ctx.PolyLineTo(CreatePoints(startPoint, endPoint, diff, count).ToArray(), true, false);
						}

						// Freeze the geometry for performance benefits
						geometry.Freeze();

						var pen = new Pen(brush, 1);

						pen.Freeze();
						drawingContext.DrawGeometry(Brushes.Transparent, pen, geometry);
						continue;
					}

					if (lf.Type == TextMarker.TextMarkerType.RuntimeValue)
					{
						var start = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column), VisualYPosition.LineTop);
						var end = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + lf.Name.Length), VisualYPosition.LineTop);

						var brush = _colorBackgroundRuntimeValue.BackgroundBrush();

						BackgroundGeometryBuilder builder = new BackgroundGeometryBuilder();

						// The rectangle covers the full height of the visual line, from its top to
						// top plus Height.
						builder.AddRectangle(start.X + offset.X, offset.Y + l.VisualTop, end.X + offset.X, offset.Y + l.VisualTop + l.Height);

						Geometry geometry = builder.CreateGeometry();
						// Something is drawn only if the builder returns a geometry.
						if (geometry != null)
						{
							drawingContext.DrawGeometry(brush, null, geometry);
						}
						continue;
					}

					// Drawn the same way as errors but always in red.
					if (lf.Type == TextMarker.TextMarkerType.LongVariableName)
					{
						var start = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + 1),
							VisualYPosition.LineTop);
						var end = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + lf.Name.Length + 1), VisualYPosition.LineTop);

						var startPoint = new Point(start.X + offset.X, offset.Y + l.VisualTop + l.Height);
						var endPoint = new Point(end.X + offset.X, offset.Y + l.VisualTop + l.Height);

						Brush brush = new SolidColorBrush(Colors.Red);
						brush.Freeze();
						var diff = 2.5;
						int count = Math.Max((int)((endPoint.X - startPoint.X) / diff) + 1, 4);


						StreamGeometry geometry = new StreamGeometry();

						using (StreamGeometryContext ctx = geometry.Open())
						{
							ctx.BeginFigure(startPoint, false, false);
							ctx.PolyLineTo(CreatePoints(startPoint, endPoint, diff, count).ToArray(), true, false);
						}

						// Freeze the geometry for performance benefits
						geometry.Freeze();

						var pen = new Pen(brush, 1);

						pen.Freeze();
						drawingContext.DrawGeometry(Brushes.Transparent, pen, geometry);
						continue;
					}

					// Drawn the same way as errors, in brown.
					if (lf.Type == TextMarker.TextMarkerType.NotAsciiChars)
					{
						var start = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + 1), VisualYPosition.LineTop);
						var end = _editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(lf.Line, lf.Column + lf.Name.Length + 1), VisualYPosition.LineTop);

						var startPoint = new Point(start.X + offset.X, offset.Y + l.VisualTop + l.Height);
						var endPoint = new Point(end.X + offset.X, offset.Y + l.VisualTop + l.Height);

						Brush brush = new SolidColorBrush(Colors.Brown);
						brush.Freeze();
						var diff = 2.5;
						int count = Math.Max((int)((endPoint.X - startPoint.X) / diff) + 1, 4);


						StreamGeometry geometry = new StreamGeometry();

						using (StreamGeometryContext ctx = geometry.Open())
						{
							ctx.BeginFigure(startPoint, false, false);
							ctx.PolyLineTo(CreatePoints(startPoint, endPoint, diff, count).ToArray(), true, false);
						}

						// Freeze the geometry for performance benefits
						geometry.Freeze();

						var pen = new Pen(brush, 1);

						pen.Freeze();
						drawingContext.DrawGeometry(Brushes.Transparent, pen, geometry);
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Yields points lazily. Even i stays on the baseline and odd i rises by offset, so with
		/// offset 2.5 the y values run y, y-2.5, y, y-2.5 and so on, making a zigzag whose height
		/// equals its step.
		/// </summary>
		private IEnumerable<Point> CreatePoints(Point start, Point end, double offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				yield return new Point(start.X + i * offset, start.Y - ((i + 1) % 2 == 0 ? offset : 0));
			}
		}

		VisualLine GetVisualLineFor(TextMarker lf, ReadOnlyCollection<VisualLine> visualLines, int startVLine, int endVLine)
		{
			VisualLine l = null;
			if (endVLine == startVLine)
			{
				l = visualLines[endVLine];
				if (lf.Line >= l.FirstDocumentLine.LineNumber && lf.Line <= l.LastDocumentLine.LineNumber)
					return l;
				else
					return null;
			}
			else if ((endVLine - startVLine) == 1)
			{
				if (lf.Line >= visualLines[startVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[startVLine].LastDocumentLine.LineNumber)
					return visualLines[startVLine];
				else if (lf.Line >= visualLines[endVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[endVLine].LastDocumentLine.LineNumber)
					return visualLines[endVLine];
				else
					return null;
			}

			// Both halves keep mid, so the one- and two-line base cases above always end the
			// recursion.
			int mid = (endVLine + startVLine) / 2;
			l = visualLines[mid];
			int midStart = l.FirstDocumentLine.LineNumber;
			int midEnd = l.LastDocumentLine.LineNumber;

			if (lf.Line >= midStart && lf.Line <= midEnd)
				return l;

			if (lf.Line <= midStart)
				return GetVisualLineFor(lf, visualLines, startVLine, mid);
			else
				return GetVisualLineFor(lf, visualLines, mid, endVLine);
		}
	}
}
