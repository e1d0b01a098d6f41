/*
 * Paints full-width background bands behind editor lines that carry markers such as debug step,
 * compile error or warning, runtime error, breakpoint, highlighted code and current execution
 * line. A static constructor resolves one default color per marker from the "Common" section of
 * the editor color scheme, or builds a solid fallback brush when no entry is usable. Each instance
 * copies those defaults into fields that public properties can override; assigning null restores
 * the default. On each render pass, Draw walks the editor's LineFeatures, keeps those inside the
 * visible range, picks one color per line by a fixed priority, and locates the matching visual
 * line by binary search.
 */
using System;
using System.Collections.ObjectModel;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
	/// <summary>
	/// Registered with the editor's TextView as a background renderer, so Draw runs on every redraw
	/// of the view.
	/// </summary>
	public class LineBackgroundDecorator : IBackgroundRenderer
	{
		/// <summary>
		/// Source of the LineFeatures read on each Draw; set once in the constructor and never null
		/// afterwards.
		/// </summary>
		private TextEditorBase _editor;

		/// <summary>
		/// Shared defaults set once by the static constructor; the property setters fall back to
		/// these when given null.
		/// </summary>
		public static HighlightingColor s_colorLineDebugStep;
		public static HighlightingColor s_colorLineCompileError;
		public static HighlightingColor s_colorLineCompileWarning;
		public static HighlightingColor s_colorLineRuntimeError;
		public static HighlightingColor s_colorLineBreakpoint;
		public static HighlightingColor s_colorHighlightedCode;
		public static HighlightingColor s_colorCurrentExecutionLine;

		/// <summary>
		/// Per-instance colors, seeded from the static defaults in the constructor and replaceable
		/// through the Brush properties.
		/// </summary>
		public HighlightingColor _colorLineDebugStep;
		public HighlightingColor _colorLineCompileError;
		public HighlightingColor _colorLineCompileWarning;
		/// <summary>
		/// Unlike its neighbours this field is static, so a value set through BrushLineRuntimeError
		/// applies to every decorator instance.
		/// </summary>
		public static HighlightingColor _colorLineRuntimeError;
		public HighlightingColor _colorLineBreakpoint;
		public HighlightingColor _colorHighlightedCode;
		public HighlightingColor _colorCurrenExecutionLine;

		/// <summary>
		/// Breakpoint and HighlightedCode accept any non-null scheme entry, while the other markers
		/// also need a non-null Background; otherwise a solid fallback brush is created.
		/// </summary>
		static LineBackgroundDecorator()
		{
			HighlightingColor b = EditorColorScheme.Instance.GetColor("Common", "Breakpoint");
			if (b != null)
			{
				s_colorLineBreakpoint = b;
			}
			else
			{
				s_colorLineBreakpoint = new HighlightingColor();
				s_colorLineBreakpoint.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 196, 255, 196));
			}


			b = EditorColorScheme.Instance.GetColor("Common", "DebugStep");
			if ((b != null) && (b.Background != null))
			{
				s_colorLineDebugStep = b;
			}
			else
			{
				s_colorLineDebugStep = new HighlightingColor();
				s_colorLineDebugStep.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 255, 196, 255));
			}



			b = EditorColorScheme.Instance.GetColor("Common", "CompileErrorLine");
			if ((b != null) && (b.Background != null))
			{
				s_colorLineCompileError = b;
			}
			else
			{

				s_colorLineCompileError = new HighlightingColor();
				s_colorLineCompileError.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 255, 196, 196));
			}


			b = EditorColorScheme.Instance.GetColor("Common", "CompileWarningLine");
			if ((b != null) && (b.Background != null))
			{
				s_colorLineCompileWarning = b;
			}
			else
			{
				s_colorLineCompileWarning = new HighlightingColor();
				s_colorLineCompileWarning.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 237, 231, 118));
			}

			b = EditorColorScheme.Instance.GetColor("Common", "RuntimeErrorLine");
			if ((b != null) && (b.Background != null))
			{
				s_colorLineRuntimeError = b;
			}
			else
			{
				s_colorLineRuntimeError = new HighlightingColor();
				s_colorLineRuntimeError.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 225, 229, 104));
			}
			// Seeds the shared runtime-error field here, so the instance constructor's null check
			// normally finds it already set.
			_colorLineRuntimeError = s_colorLineRuntimeError;

			b = EditorColorScheme.Instance.GetColor("Common", "HighlightedCode");
			if (b != null)
			{
				s_colorHighlightedCode = b;
			}
			else
			{
				s_colorHighlightedCode = new HighlightingColor();
				s_colorHighlightedCode.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 196, 255, 196));
			}

			b = EditorColorScheme.Instance.GetColor("Common", "CurrentExecutionLine");
			if ((b != null) && (b.Background != null))
			{
				s_colorCurrentExecutionLine = b;
			}
			else
			{
				s_colorCurrentExecutionLine = new HighlightingColor();
				s_colorCurrentExecutionLine.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 255, 196, 255));
			}
		}


		/// <summary>
		/// Throws ArgumentNullException for a null editor, because Draw reads its LineFeatures
		/// unconditionally.
		/// </summary>
		public LineBackgroundDecorator(TextEditorBase editor)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}

			_colorLineDebugStep = LineBackgroundDecorator.s_colorLineDebugStep;
			_colorLineBreakpoint = LineBackgroundDecorator.s_colorLineBreakpoint;
			_colorHighlightedCode = LineBackgroundDecorator.s_colorHighlightedCode;
			_colorLineCompileError = LineBackgroundDecorator.s_colorLineCompileError;
			_colorLineCompileWarning = LineBackgroundDecorator.s_colorLineCompileWarning;
			// Only fills the shared runtime-error color when it is empty, so a color set earlier
			// through BrushLineRuntimeError survives the creation of new decorators.
			if (_colorLineRuntimeError == null)
			{
				_colorLineRuntimeError = LineBackgroundDecorator.s_colorLineRuntimeError;
			}
			_colorCurrenExecutionLine = LineBackgroundDecorator.s_colorCurrentExecutionLine;

			_editor = editor;
		}

		public HighlightingColor BrushLineDebugStep
		{
			get
			{
				return _colorLineDebugStep;
			}
			// Null resets to the static default, so the field never holds null after construction.
			set
			{
				if (value == null)
				{
					_colorLineDebugStep = s_colorLineDebugStep;
				}
				else
				{
					_colorLineDebugStep = value;
				}
			}
		}

		public HighlightingColor BrushLineBreakpoint
		{
			get
			{
				return _colorLineBreakpoint;
			}
			set
			{
				if (value == null)
				{
					_colorLineBreakpoint = s_colorLineBreakpoint;
				}
				else
				{
					_colorLineBreakpoint = value;
				}
			}
		}

		public HighlightingColor BrushLineCompileError
		{
			get
			{
				return _colorLineCompileError;
			}
			set
			{
				if (value == null)
				{
					_colorLineCompileError = s_colorLineCompileError;
				}
				else
				{
					_colorLineCompileError = value;
				}
			}
		}

		/// <summary>
		/// Static property: reading or setting it affects all decorators at once.
		/// </summary>
		public static HighlightingColor BrushLineRuntimeError
		{
			get
			{
				return _colorLineRuntimeError;
			}
			set
			{
				if (value == null)
				{
					_colorLineRuntimeError = s_colorLineRuntimeError;
				}
				else
				{
					_colorLineRuntimeError = value;
				}
			}
		}

		public HighlightingColor BrushHighlightedCode
		{
			get
			{
				return _colorHighlightedCode;
			}
			set
			{
				if (value == null)
				{
					_colorHighlightedCode = s_colorHighlightedCode;
				}
				else
				{
					_colorHighlightedCode = value;
				}
			}
		}

		public HighlightingColor BrushLineExecution
		{
			get
			{
				return _colorCurrenExecutionLine;
			}
			set
			{
				if (value == null)
				{
					_colorCurrenExecutionLine = s_colorCurrentExecutionLine;
				}
				else
				{
					_colorCurrenExecutionLine = value;
				}
			}
		}
		#region IBackgroundRenderer Members

		/// <summary>
		/// Background layer places these bands beneath the selection and the text.
		/// </summary>
		KnownLayer IBackgroundRenderer.Layer
		{
			get
			{
				// draw behind selection
				return KnownLayer.Background;
			}
		}

		void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
		{
			ReadOnlyCollection<VisualLine> visualLines = textView.VisualLines;
			if (visualLines.Count == 0)
				return;

			if (visualLines.Count > 0)
			{
				int startLine = visualLines[0].FirstDocumentLine.LineNumber;
				int endLine = visualLines[visualLines.Count - 1].FirstDocumentLine.LineNumber;

				// VisualTop is measured from the document top; adding the negated offset converts
				// it to view coordinates, e.g. VisualTop 300 with ScrollOffset.Y 280 draws at 20.
				Vector scrollOffset = -textView.ScrollOffset;
				{
					// The loop treats LineFeatures as ordered by line: the first feature past
					// endLine stops all drawing, so any unordered feature after it is not painted.
					foreach (var lf in _editor.LineFeatures)
					{
						if (lf.Line < startLine)
						{
							continue; //--> Not displayed, draws the background for the currently displayed text only. 
						}
						if (lf.Line > endLine) return;  //--> we are done drawing
						System.Windows.Media.Brush textBackground = GetTextBackground(lf);
						if (textBackground != null)
						{
							BackgroundGeometryBuilder geobuilder = new BackgroundGeometryBuilder();
							// Searches the whole visible collection; a null result means no visual
							// line covers that document line, and nothing is drawn for it.
							VisualLine vl = GetVisualLineFor(lf, visualLines, 0, visualLines.Count - 1);
							if (vl != null)
							{
								// The band spans the full ActualWidth of the view, not just the
								// text on the line.
								geobuilder.AddRectangle(0, scrollOffset.Y + vl.VisualTop, ((FrameworkElement)textView).ActualWidth,
									scrollOffset.Y + vl.VisualTop + vl.Height);
								var geometry = geobuilder.CreateGeometry();
								if (geometry != null)
								{
									drawingContext.DrawGeometry(textBackground, null, geometry);
								}
							}
						}
					}
				}
			}
		}

		private VisualLine GetVisualLineFor(LineFeature lf, ReadOnlyCollection<VisualLine> visualLines, int startVLine, int endVLine)
		{
			VisualLine vl = null;
			if (endVLine == startVLine)
			{
				vl = visualLines[endVLine];
				if ((lf.Line >= vl.FirstDocumentLine.LineNumber) && (lf.Line <= vl.LastDocumentLine.LineNumber))
				{
					return vl;
				}
				else
				{
					return null;
				}
			}
			else if (endVLine - startVLine == 1)
			{
				if ((lf.Line >= visualLines[startVLine].FirstDocumentLine.LineNumber) && (lf.Line <= visualLines[startVLine].LastDocumentLine.LineNumber))
				{
					return visualLines[startVLine];
				}
				if ((lf.Line >= visualLines[endVLine].FirstDocumentLine.LineNumber) && (lf.Line <= visualLines[endVLine].LastDocumentLine.LineNumber))
				{
					return visualLines[endVLine];
				}
				return null;

			}
			else
			{
				// Both recursive calls keep mid in the range, so the range shrinks to two or one
				// entries, which the earlier branches settle directly.
				int mid = (endVLine + startVLine) / 2;
				vl = visualLines[mid];
				int line1 = vl.FirstDocumentLine.LineNumber;
				int line2 = vl.LastDocumentLine.LineNumber;
				if ((lf.Line >= line1) && (lf.Line <= line2))
				{
					return vl;
				}
				// Target is at or before this visual line's first line, so it can only lie in the
				// lower half.
				if (lf.Line <= line1)
				{
					return GetVisualLineFor(lf, visualLines, startVLine, mid);
				}
				return GetVisualLineFor(lf, visualLines, mid, endVLine);
			}
		}

		/// <summary>
		/// Returns one brush by fixed priority, e.g. a line with both CompileError and Breakpoint
		/// gets the compile-error color; null when no listed marker is present, which makes Draw
		/// skip the line.
		/// </summary>
		private Brush GetTextBackground(LineFeature lf)
		{

			if (lf.HasDecorator(LineDecorationIndex.DebugStep))
			{
				return _colorLineDebugStep.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.CompileError))
			{
				return _colorLineCompileError.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.RuntimeError))
			{
				return LineBackgroundDecorator._colorLineRuntimeError.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.CompileWarning))
			{
				return _colorLineCompileWarning.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.Breakpoint))
			{
				return _colorLineBreakpoint.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.HighlightedCode))
			{
				return _colorHighlightedCode.BackgroundBrush();
			}
			if (lf.HasDecorator(LineDecorationIndex.CurrentExecutionLine))
			{
				return _colorCurrenExecutionLine.BackgroundBrush();
			}
			return null;
		}


		#endregion


	}
}
