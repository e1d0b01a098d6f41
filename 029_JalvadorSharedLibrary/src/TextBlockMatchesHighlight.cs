/*
 * Attached properties that show search hits in a TextBlock as styled runs, bold by default.
 * Setting Match (one segment) or Matches (a sequence) rebuilds the Inlines from the segments' own
 * Text and highlights the matched spans with HighlightStyle. A change to any of the three
 * properties goes through UpdateContent. The first time highlighting is applied, the TextBlock's
 * local Text value or binding is kept in a private attached property, and it is put back once both
 * Match and Matches are empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

#endregion

namespace Jalvador.SharedLibrary
{
    public static class TextBlockMatchesHighlight
    {

        static readonly Type _myType = typeof(TextBlockMatchesHighlight);


        /// <summary>
        /// The default is the lazily built bold Run style; changing the style re-renders the
        /// TextBlock.
        /// </summary>
        public static readonly DependencyProperty HighlightStyleProperty = DependencyProperty.RegisterAttached(
            "HighlightStyle",
            typeof(Style),
            _myType,
            new FrameworkPropertyMetadata(DefaultHighlightStyle, OnHighlightStyleChanged)
            );

        /// <summary>
        /// Built once and sealed, so the same Style is shared by every TextBlock that sets none of
        /// its own. The inner DefaultHighlightStyle access just returns the field assigned on the
        /// line before.
        /// </summary>
        public static Style DefaultHighlightStyle
        {
            get
            {
                if (_defaultHighlightStyle == null)
                {
                    _defaultHighlightStyle = new Style(typeof(Run));
                    var setter = new Setter(TextElement.FontWeightProperty, FontWeights.Bold);
                    DefaultHighlightStyle.Setters.Add(setter);

                    _defaultHighlightStyle.Seal();
                }

                return _defaultHighlightStyle;
            }
        }

        static Style _defaultHighlightStyle;


        public static Style GetHighlightStyle(DependencyObject d)
        {
            return (Style)d.GetValue(HighlightStyleProperty);
        }

        public static void SetHighlightStyle(DependencyObject d, Style val)
        {
            d.SetValue(HighlightStyleProperty, val);
        }

        static void OnHighlightStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateContent(d as TextBlock);
        }


        /// <summary>
        /// Takes precedence over Matches: when it is set, Matches is ignored and only this segment
        /// is highlighted.
        /// </summary>
        public static readonly DependencyProperty MatchProperty = DependencyProperty.RegisterAttached(
           "Match",
           typeof(TextSegment),
           _myType,
           new FrameworkPropertyMetadata(OnMatchChanged)
           );

        public static TextSegment GetMatch(DependencyObject d)
        {
            return (TextSegment)d.GetValue(MatchProperty);
        }

        public static void SetMatch(DependencyObject d, TextSegment val)
        {
            d.SetValue(MatchProperty, val);
        }

        static void OnMatchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateContent(d as TextBlock);
        }


        public static readonly DependencyProperty MatchesProperty = DependencyProperty.RegisterAttached(
           "Matches",
           typeof(IEnumerable<TextSegment>),
           _myType,
           new FrameworkPropertyMetadata(OnMatchesChanged)
           );

        public static IEnumerable<TextSegment>GetMatches(DependencyObject d)
        {
            return (IEnumerable<TextSegment>)d.GetValue(MatchesProperty);
        }

        public static void SetMatches(DependencyObject d, IEnumerable<TextSegment>val)
        {
            d.SetValue(MatchesProperty, val);
        }

        static void OnMatchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateContent(d as TextBlock);
        }


        static void UpdateContent(TextBlock tb)
        {
            // Targets that are not TextBlocks are ignored.
            if (tb == null)
            {
                return;
            }

            var match = GetMatch(tb);
            var matches = GetMatches(tb);

            // Both properties empty means highlighting is switched off, so the saved Text is
            // restored and its slot removed. A null Matches and an empty sequence are treated the
            // same.
            if (match == null && (matches == null || !matches.Any()))
            {
                var _oldTextValue = tb.ReadLocalValue(OldTextValueProperty);
                // UnsetValue means highlighting was never applied to this TextBlock, so there is
                // nothing to restore.
                if (_oldTextValue == DependencyProperty.UnsetValue)
                {
                    // Shouldnt' be here.
                    return;
                }
                else if (_oldTextValue == _nonSetValue)
                {
                    tb.ClearValue(TextBlock.TextProperty);
                }
                else if (_oldTextValue is BindingBase)
                {
                    BindingOperations.SetBinding(tb, TextBlock.TextProperty, _oldTextValue as BindingBase);
                }
                else
                {
                    tb.SetValue(TextBlock.TextProperty, _oldTextValue);
                }

                tb.ClearValue(OldTextValueProperty);
            }
            else
            {
                // Saving happens only on the first highlighted update, so the value kept is the
                // one from before any highlighting.
                if (tb.ReadLocalValue(OldTextValueProperty) == DependencyProperty.UnsetValue)
                {
                    var val = tb.ReadLocalValue(TextBlock.TextProperty);
                    if (val != DependencyProperty.UnsetValue)
                    {
                        // A bound Text reads back as a BindingExpression, so the BindingBase
                        // behind it is stored instead; restoring can then attach the same binding
                        // again.
                        if (val is BindingExpression)
                        {
                            tb.SetValue(OldTextValueProperty, BindingOperations.GetBindingBase(tb, TextBlock.TextProperty));
                        }
                        else
                        {
                            tb.SetValue(OldTextValueProperty, val);
                        }
                    }
                    else
                    {
                        // we're using a marker for "no value" because
                        // 'null' may be a valid value that the caller wants to set.
                        tb.SetValue(OldTextValueProperty, _nonSetValue);
                    }
                }

                var highlightStyle = GetHighlightStyle(tb);


                List<Run> runs = new List<Run>(3);
                int currPos = 0;
                int endPos = 0;
                TextSegment seg = null;
                int matchCount = 0;


                // For one match at SegmentPos 4 with length 3 in a 10-character Text, a plain run
                // covers 0–3, currPos becomes 4 and endPos 7. The closing steps then add
                // highlighted 4–6 and the plain tail 7–9.
                if (match != null)
                {
                    TextSegment m;
                    matchCount = 1;
                    seg = m = match;

                    if (endPos != m.SegmentPos)
                    {
                        runs.Add(new Run(m.Text.Substring(endPos, m.SegmentPos - endPos)));

                        currPos = m.SegmentPos;
                        endPos = m.SegmentPos + m.SegmentLength;
                    }
                    else
                    {
                        endPos += m.SegmentLength;
                    }
                }
                else
                {
                    // The pending highlight span from currPos to endPos is flushed only when a gap
                    // appears, so touching segments merge into one run. For Text "abcdef" with
                    // segments (1,2) and (3,1), the first adds plain "a" and sets currPos 1,
                    // endPos 3. The second starts at 3, so endPos grows to 4. The closing steps
                    // then add highlighted "bcd" and plain "ef". Segments are expected in
                    // ascending, non-overlapping order.
                    foreach (var m in matches)
                    {
                        matchCount++;
                        seg = m;

                        if (endPos != m.SegmentPos)
                        {
                            if (endPos > currPos)
                            {
                                runs.Add(new Run(m.Text.Substring(currPos, endPos - currPos)) { Style = highlightStyle });
                            }

                            runs.Add(new Run(m.Text.Substring(endPos, m.SegmentPos - endPos)));

                            currPos = m.SegmentPos;
                            endPos = m.SegmentPos + m.SegmentLength;
                        }
                        else
                        {
                            endPos += m.SegmentLength;
                        }
                    }
                }

                // Flushes the last pending highlight span and then the unmatched tail, both cut
                // from the last segment's Text.
                if (endPos > currPos)
                {
                    runs.Add(new Run(seg.Text.Substring(currPos, endPos - currPos)) { Style = highlightStyle });
                }

                if (endPos < seg.Text.Length)
                {
                    runs.Add(new Run(seg.Text.Substring(endPos)));
                }

                // With more than one segment, a gray, localized count is appended after two
                // spaces.
                if (matchCount > 1)
                {
                    var run = new Run("  " + string.Format(Properties.Localizable.Str_Xmatches_, matchCount));
                    run.Foreground = SystemColors.GrayTextBrush;
                    runs.Add(run);
                }

                // Replacing the Inlines is what displaces the plain Text while highlighting is
                // active.
                tb.Inlines.Clear();
                tb.Inlines.AddRange(runs);
            }
        }


        /// <summary>
        /// A unique marker meaning the TextBlock had no local Text, distinct from a locally set
        /// null.
        /// </summary>
        static object _nonSetValue = new object();

        /// <summary>
        /// Holds the pre-highlight Text value, binding or marker. It is private, so only
        /// UpdateContent writes it.
        /// </summary>
        static readonly DependencyProperty OldTextValueProperty = DependencyProperty.RegisterAttached(
           "OldTextValue",
           typeof(object),
           _myType
           );
    }
}
