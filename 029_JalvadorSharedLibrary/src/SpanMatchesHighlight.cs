using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// For <see cref="Span"/>, contains attached properties <see cref="HighlightStyleProperty"/>, <see cref="MatchProperty"/>, and <see cref="MatchesProperty"/>,
	/// whose change notifications cause the span content to be updated.
	/// </summary>
	public static class SpanMatchesHighlight
	{

		#region Dependency properties

		private static readonly System.Type _myType = typeof(SpanMatchesHighlight);

		#region HighlightStyleProperty

		/// <summary>
		/// Identifies the <see cref="SpanMatchesHighlight.HighlightStyleProperty"/> dependency property.
		/// </summary>
		/// <remarks>
		/// Defines an attached property of type <see cref="System.Windows.Style"/> that is used to highlight matches in the span content.
		/// </remarks>
		public static readonly DependencyProperty HighlightStyleProperty
			= DependencyProperty.RegisterAttached("HighlightStyle", typeof(Style),
			  _myType, new FrameworkPropertyMetadata(
				TextBlockMatchesHighlight.DefaultHighlightStyle, OnHighlightStyleChanged
				));

		/// <summary>
		/// Gets the value of the <see cref="HighlightStyleProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static Style GetHighlightStyle(DependencyObject d)
		{
			return (Style)d.GetValue(HighlightStyleProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="HighlightStyleProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static void SetHighlightStyle(DependencyObject d, Style val)
		{
			d.SetValue(HighlightStyleProperty, val);
		}

		private static void OnHighlightStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UpdateContent(d as Span);
		}

		#endregion

		#region Match

		/// <summary>
		/// Identifies the <see cref="SpanMatchesHighlight.MatchProperty"/> dependency property.
		/// </summary>
		/// <remarks>
		/// Defines an attached property of type <see cref="TextSegment"/> that is used to highlight a match, i.e. a portion of the span content.
		/// </remarks>
		public static readonly DependencyProperty MatchProperty
			= DependencyProperty.RegisterAttached("Match", typeof(TextSegment),
			  _myType, new FrameworkPropertyMetadata(OnMatchChanged));

		/// <summary>
		/// Gets the value of the <see cref="MatchProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static TextSegment GetMatch(DependencyObject d)
		{
			return (TextSegment)d.GetValue(MatchProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="MatchProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static void SetMatch(DependencyObject d, TextSegment val)
		{
			d.SetValue(MatchProperty, val);
		}

		private static void OnMatchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UpdateContent(d as Span);
		}

		#endregion

		#region MatchesProperty

		/// <summary>
		/// Identifies the <see cref="MatchesProperty"/>  dependency property.
		/// </summary>
		/// <remarks>
		/// Defines an attached property of type <see cref="IEnumerable{TextSegment}"/> that is used to highlight matches, i.e. the portions of the span content.
		/// </remarks>
		public static readonly DependencyProperty MatchesProperty
			= DependencyProperty.RegisterAttached("Matches", typeof(IEnumerable<TextSegment>),
			  _myType, new FrameworkPropertyMetadata(OnMatchesChanged));

		/// <summary>
		/// Gets the value of the <see cref="MatchesProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static IEnumerable<TextSegment> GetMatches(DependencyObject d)
		{
			return (IEnumerable<TextSegment>)d.GetValue(MatchesProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="MatchesProperty"/> attached dependency property for the specified dependency object.
		/// </summary>
		public static void SetMatches(DependencyObject d, IEnumerable<TextSegment> val)
		{
			d.SetValue(MatchesProperty, val);
		}

		private static void OnMatchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			UpdateContent(d as Span);
		}

		#endregion

		#endregion

		/// <summary>
		/// Updates the span content using the match attached properties.
		/// </summary>
		private static void UpdateContent(Span s)
		{
			// Spans without these attached properties, or objects that are not a Span, are left
			// alone.
			if (s == null)
				return;

			TextSegment textSegment = GetMatch(s);
			IEnumerable<TextSegment> textMatches = GetMatches(s);
			// With neither Match nor any Matches, the span is emptied rather than showing plain
			// text. Match takes precedence over Matches.
			if (textSegment == null && (textMatches == null || !textMatches.Any()))
			{
				s.Inlines.Clear();
				return;
			}

			var hlStyle = GetHighlightStyle(s);

			// Runs are collected first and swapped in at the end, so a Substring that throws
			// leaves the previous content in place.
			var inlines = new System.Collections.Generic.List<Run>(3);
			// inPos is the end of the text consumed so far. The range from outPos to inPos is a
			// match not yet written as a highlighted run.
			int outPos = 0;
			int inPos = 0;

			TextSegment lastSeg = null;

			int nrMatches = 0;
			if (textSegment != null)
			{
				var m = lastSeg = textSegment; nrMatches = 1;
				// A match at position 0 stays pending and is written by the pending-match check
				// below.
				if (inPos == m.SegmentPos)
				{   //  Match at the beginning of the content
					inPos += m.SegmentLength;
				}
				else
				{   //  Match within the content: output preceding content
					inlines.Add(new Run(m.Text.Substring(inPos, m.SegmentPos - inPos)));
					outPos = m.SegmentPos;
					inPos = m.SegmentPos + m.SegmentLength;
				}
			}
			else
			{
				// Matches must be ascending and non-overlapping on the same Text. A SegmentPos
				// below inPos makes Substring throw.
				foreach (var m in textMatches)
				{
					++nrMatches;
					lastSeg = m;

					// A match starting exactly where the previous one ended is merged into the
					// same highlighted run.
					if (inPos == m.SegmentPos)
					{   //  Match exactly at the contents output pos
						inPos += m.SegmentLength;
						continue;
					}

					// Example for "abcabc" with matches (0,1) and (3,1): the second match writes
					// highlighted "a", then plain "bc". The end code adds highlighted "a" and
					// plain "bc".
					if (inPos > outPos)
					{   //  Some content pending for output
						//  Add pending content (will be formatted as highlighted)
						inlines.Add(new Run(m.Text.Substring(outPos, inPos - outPos))
						{
							Style = hlStyle
						});
					}

					//  Add intermediate content
					inlines.Add(new Run(m.Text.Substring(inPos, m.SegmentPos - inPos)));

					outPos = m.SegmentPos;
					inPos = m.SegmentPos + m.SegmentLength;
				}
			}

			//  Check for pending match
			if (inPos > outPos)
			{
				inlines.Add(new Run(lastSeg.Text.Substring(outPos, inPos - outPos))
				{
					Style = hlStyle
				});
			}
			//  Check for pending text
			if (inPos < lastSeg.Text.Length)
			{
				inlines.Add(new Run(lastSeg.Text.Substring(inPos)));
			}

			// The count suffix is added only for more than one match, after two spaces and in the
			// system gray text color.
			if (nrMatches > 1)
			{
				var matchesText = new Run("  " + String.Format(Properties.Localizable.Str_Xmatches_, nrMatches));
				matchesText.Foreground = SystemColors.GrayTextBrush;
				inlines.Add(matchesText);
			}

			s.Inlines.Clear();
			s.Inlines.AddRange(inlines);
		}
	}
}
