using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.SharedLibrary.TextEditing
{
	/// <summary>
	/// The margin left of the text that marks the lines holding breakpoints, bookmarks, errors
	/// and the execution line, one mark per line, redrawn when a decoration changes.
	/// </summary>
	public class LineFeatureMargin : AbstractMargin
	{
		private const double MarginWidth = 16;
		private readonly LineFeatureContainer _lineFeatures;

		public LineFeatureMargin(LineFeatureContainer lineFeatures)
		{
			_lineFeatures = lineFeatures;
			if (_lineFeatures != null)
				_lineFeatures.DecorationChanged += (sender, line) => InvalidateVisual();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			return new Size(MarginWidth, 0);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var textView = TextView;
			if (_lineFeatures == null || textView == null || !textView.VisualLinesValid)
				return;
			foreach (VisualLine visualLine in textView.VisualLines)
			{
				int lineNumber = visualLine.FirstDocumentLine.LineNumber;
				foreach (var feature in _lineFeatures.Features)
				{
					if (feature.Line != lineNumber)
						continue;
					Brush brush = BrushFor(feature);
					if (brush == null)
						break;
					double y = visualLine.VisualTop - textView.VerticalOffset + visualLine.Height / 2;
					double radius = System.Math.Min(MarginWidth, visualLine.Height) / 2 - 1;
					drawingContext.DrawEllipse(brush, null, new Point(MarginWidth / 2, y), radius, radius);
					break;
				}
			}
		}

		private static Brush BrushFor(LineFeature feature)
		{
			if (feature.HasDecorator(LineDecorationIndex.CurrentExecutionLine) || feature.HasDecorator(LineDecorationIndex.DebugStep))
				return Brushes.Gold;
			if (feature.HasDecorator(LineDecorationIndex.Breakpoint))
				return Brushes.Firebrick;
			if (feature.HasDecorator(LineDecorationIndex.BreakpointDisabled))
				return Brushes.LightGray;
			if (feature.HasDecorator(LineDecorationIndex.CompileError) || feature.HasDecorator(LineDecorationIndex.RuntimeError))
				return Brushes.Red;
			if (feature.HasDecorator(LineDecorationIndex.CompileWarning))
				return Brushes.Orange;
			if (feature.HasDecorator(LineDecorationIndex.Bookmark))
				return Brushes.SteelBlue;
			return null;
		}
	}
}
