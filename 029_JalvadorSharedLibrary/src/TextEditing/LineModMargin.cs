/*
 * Draws a narrow strip in the editor gutter beside each visible line whose feature entry carries
 * the Modified decoration. Measuring and rendering both walk the text view's visual lines and the
 * feature container in step, like a merge of two sorted lists, so they only match up when Features
 * yields lines in ascending order. The colour is a per-instance value that falls back to a static
 * default, taken from the colour scheme or a fixed brush. The margin listens for
 * VisualLinesChanged on whichever text view it is attached to and redraws on each change. Dispose
 * unhooks that listener.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
	public class LineModMargin : AbstractMargin, System.Windows.IWeakEventListener, System.ComponentModel.INotifyPropertyChanged, IDisposable
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#region Variables and Properties
		/// <summary>
		/// Source of per-line decorations. Measure and render both enumerate it alongside the
		/// visual lines.
		/// </summary>
		private LineFeatureContainer _lineFeatures;
		/// <summary>
		/// Kept so Dispose can unhook VisualLinesChanged from the view attached last.
		/// </summary>
		private TextView _lastTextViewEventSource;
		/// <summary>
		/// Width of the drawn strip, and the width reported when the available width is unbounded.
		/// </summary>
		private const int DefaultWidth = 4;
		/// <summary>
		/// Holds the data for the color of the status of the line.
		/// </summary>
		public static HighlightingColor s_colorModifiedLine;
		private const int LeftPadding = 2;

		/// <summary>
		/// Instance of color of the status of the line, this can be left unchanged or set to null to use the default value.
		/// </summary>
		public HighlightingColor _colorModifiedLine = s_colorModifiedLine;
		#endregion

		#region Constructor
		/// <summary>
		/// Registers this type as its own default style key so WPF looks up a style for
		/// LineModMargin. The scheme's "Common" modified-line colour is used only if it has a
		/// background, because rendering draws with its background brush. Otherwise a fixed opaque
		/// brush is built.
		/// </summary>
		static LineModMargin()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(LineModMargin), new FrameworkPropertyMetadata(typeof(LineModMargin)));
			var clr = EditorColorScheme.Instance.GetColor("Common", EditorColorScheme.s_ColorID_ModifiedLine);
			if (clr != null && clr.Background != null)
			{
				s_colorModifiedLine = clr;
			}
			else
			{
				s_colorModifiedLine = new HighlightingColor();
				s_colorModifiedLine.Background = new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(0xff, 0x9b, 0xc1, 0x00));
			}
		}

		public LineModMargin(LineFeatureContainer lineFeatures)
		{
			_lineFeatures = lineFeatures;
			// Leaves one unit of space on each side of the strip.
			this.Margin = new Thickness(1, 0, 1, 0);
		}

		/// <summary>
		/// CallerMemberName fills propertyName with the calling member's name when the caller omits
		/// it.
		/// </summary>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region Overrides
		protected override Size MeasureOverride(Size availableSize)
		{
			var textView = this.TextView;
			double widht = 0;
			double height = availableSize.Width == double.PositiveInfinity ? LineModMargin.DefaultWidth : availableSize.Width;
			if (height == double.PositiveInfinity)
			{
				height = 0;
			}

			if (textView != null && textView.VisualLinesValid && textView.VisualLines.Count > 0)
			{
				var vl = textView.VisualLines.GetEnumerator();
				var fl = _lineFeatures.Features.GetEnumerator();
				// With no visual lines or no features, the height is 0.
				if (!vl.MoveNext() || !fl.MoveNext())
				{
					return new Size(height, 0);
				}
				for (; ; )
				{
					// The visual line is past the feature, so the feature side catches up. Once
					// the features run out, the walk ends.
					if (vl.Current.FirstDocumentLine.LineNumber > fl.Current.Line)
					{
						if (fl.MoveNext()) continue; else break;
					}
					// The feature is further down, so the visual lines advance instead.
					if (vl.Current.FirstDocumentLine.LineNumber < fl.Current.Line)
					{
						if (vl.MoveNext()) continue; else break;
					}
					//	We have found a feature line we are looking for.
					if (fl.Current.HasDecorator(LineDecorationIndex.Modified))
					{
						widht += vl.Current.Height;
					}
					// A matched pair consumes one item from each side. The walk ends as soon as
					// either side is exhausted.
					if (!vl.MoveNext() || !fl.MoveNext())
					{
						break;
					}
				}
			}
			return new Size(height, Math.Min(availableSize.Height, widht));
		}

		/// <summary>
		/// Uses the same lockstep walk as MeasureOverride, but draws a strip DefaultWidth wide for
		/// each matched Modified line instead of summing heights.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			var textView = this.TextView;
			Size renderSize = this.RenderSize;

			if (textView != null && textView.VisualLinesValid && textView.VisualLines.Count > 0)
			{
				//Make sure we fill the margin with the backgournd color even if no lines to color.
				//This margin can be shared between two editors 
				Brush back = (Brush)GetValue(BackgroundProperty);
				drawingContext.DrawRectangle(back, null, new Rect(renderSize));
				var vl = textView.VisualLines.GetEnumerator();
				var fl = _lineFeatures.Features.GetEnumerator();
				if (!vl.MoveNext() || !fl.MoveNext())
				{
					return;
				}
				for (; ; )
				{
					if (vl.Current.FirstDocumentLine.LineNumber > fl.Current.Line)
					{
						if (fl.MoveNext()) continue; else break;
					}
					if (vl.Current.FirstDocumentLine.LineNumber < fl.Current.Line)
					{
						if (vl.MoveNext()) continue; else break;
					}
					//	We have found a feature line we are looking for.
					if (fl.Current.HasDecorator(LineDecorationIndex.Modified))
					{
						var r = new Rect(renderSize);
						// VisualTop is measured in document space, so the scroll offset is
						// subtracted to get the viewport position. For example, a top of 300 with
						// an offset of 280 draws at y = 20.
						r.Y = vl.Current.VisualTop - textView.VerticalOffset;
						r.Height = vl.Current.Height;
						r.X = 0;
						r.Width = DefaultWidth;
						drawingContext.DrawRectangle(_colorModifiedLine.BackgroundBrush(), null, r);
					}
					if (!vl.MoveNext() || !fl.MoveNext())
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Unhooks the old view before the base switch and hooks the new one afterwards. This means
		/// only the current view triggers redraws, and remembers that view for Dispose.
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
				_lastTextViewEventSource = newTextView;
			}
			this.InvalidateVisual();
		}

		/// <summary>
		/// Returns false, meaning the weak event is not handled. Subclasses may override it.
		/// </summary>
		protected virtual bool ReceiveWeakEvent(Type managerType, object sender, System.EventArgs e)
		{
			return false;
		}
		/// <summary>
		/// The explicit interface implementation forwards to the overridable method.
		/// </summary>
		bool System.Windows.IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, System.EventArgs e)
		{
			return ReceiveWeakEvent(managerType, sender, e);
		}
		#endregion

		#region Publics
		/// <summary>
		/// Scrolling, folding or editing changes the visual lines, so the strips must be redrawn.
		/// </summary>
		private void TextViewVisualLinesChanged(object sender, System.EventArgs e)
		{
			this.InvalidateVisual();
		}

		/// <summary>
		/// Assigning null restores the shared static default instead of storing null, so rendering
		/// always has a colour to use.
		/// </summary>
		public HighlightingColor ModifiedStateColor
		{
			get { return _colorModifiedLine; }
			set
			{
				if (value == null)
				{
					_colorModifiedLine = s_colorModifiedLine;
				}
				else
				{
					_colorModifiedLine = value;
				}
			}
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Drops the feature container reference and detaches from the remembered text view so the
		/// view no longer holds this margin through its event.
		/// </summary>
		public void Dispose()
		{
			_lineFeatures = null;
			if (_lastTextViewEventSource != null)
			{
				_lastTextViewEventSource.VisualLinesChanged -= TextViewVisualLinesChanged;
				base.OnTextViewChanged(_lastTextViewEventSource, null); // This is a bit of a hack but I need top make sure the event will be unhooked.
				_lastTextViewEventSource = null;
			}
		}

		#endregion

	}
}
