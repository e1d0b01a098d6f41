/*
 * Shows the document of a file-mismatch analysis in an AvalonEdit editor and colors the background
 * of each difference occurrence. Assigning Analisys on the viewer replaces the editor document and
 * hands the same analysis to a nested colorizer. The colorizer groups single-line occurrences by
 * line, and the text view calls it for each line it renders. Selection state is read while
 * painting, so a change to a segment's IsSelected appears only after Redraw. Find and replace
 * members throw NotSupportedException, and folding and comment detection are turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public class DifferenceViewer : TextEditorBase
    {
        public class EditedLineColorizer : DocumentColorizingTransformer
        {
            /// <summary>
            /// Shared colors, built once by the static constructor: translucent red (alpha 64) for
            /// plain differences and a stronger translucent green (alpha 128) for the selected one.
            /// </summary>
            public static readonly HighlightingColor s_colorLineBkg;
            public static readonly HighlightingColor s_colorLineSelectedBkg;

            public readonly Brush _colorLineBkg;
            public readonly Brush _colorLineSelecetdBkg;

            /// <summary>
            /// Per-line lists indexed by zero-based line number. Entries stay null for lines
            /// without differences.
            /// </summary>
            private List<Difference.Segment>[] _segments;
            private FileMismatch _analisys;

            static EditedLineColorizer()
            {
                s_colorLineBkg = new HighlightingColor();
                s_colorLineBkg.Background = (new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(64, 255, 0, 0)));
                s_colorLineSelectedBkg = new HighlightingColor();
                s_colorLineSelectedBkg.Background = (new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(128, 0, 255, 0)));
            }

            /// <summary>
            /// Segments are rebuilt only when a different reference is assigned; null clears them
            /// all.
            /// </summary>
            public FileMismatch Analisys
            {
                get { return _analisys; }
                set
                {
                    if (_analisys != value)
                    {
                        _analisys = value;
                        if (_analisys == null)
                        {
                            _segments = null;
                        }
                        else
                        {
                            // Sized from the line count when the analysis is assigned.
                            int lineCount = _analisys.Document.LineCount;
                            _segments = new List<Difference.Segment>[lineCount];
                            foreach (var d in _analisys.Differences)
                            {
                                foreach (var s in d.Occurences)
                                {
                                    int l = s.Anchor.Line - 1;
                                    // Multi-line occurrences are not registered, so they get no
                                    // highlight.
                                    if (!s.IsMultiline)
                                    {
                                        RegisterSegmentToLine(l, s);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Creates the line's list on first use. lineNumber must be below the array length
            /// fixed in the Analisys setter.
            /// </summary>
            private void RegisterSegmentToLine(int lineNumber, Difference.Segment seg)
            {
                List<Difference.Segment> segs = _segments[lineNumber];
                if (segs == null)
                {
                    segs = new List<Difference.Segment>();
                    _segments[lineNumber] = segs;
                }
                segs.Add(seg);

            }

            public EditedLineColorizer()
            {
                _colorLineBkg = s_colorLineBkg.BackgroundBrush();
                _colorLineSelecetdBkg = s_colorLineSelectedBkg.BackgroundBrush();
            }

            /// <summary>
            /// Walks every registered segment of every line and keeps only those anchored on the
            /// line being drawn.
            /// </summary>
            protected override void ColorizeLine(DocumentLine line)
            {
                int lineNumber = line.LineNumber - 1;
                if (_segments != null)
                {
                    foreach (var s in _segments.Where(segs => segs != null).SelectMany(segs => segs))
                    {
                        // Skip if the difference is in the other side (or if it has been deleted),
                        // or if its anchor is not on this line.
                        if (!s.IsReplaced && !s.Anchor.IsDeleted && s.Anchor.Line - 1 == lineNumber)
                        {
                            // The end is clipped to the line end: a segment at offset 100 with
                            // length 30 on a line ending at 120 is colored from 100 to 120.
                            base.ChangeLinePart(s.Anchor.Offset, Math.Min(s.Anchor.Offset + s.Length, line.EndOffset),
                                (element) =>
                                {
                                    // IsSelected is read when the line is drawn, so the brush
                                    // follows the current selection state.
                                    element.TextRunProperties.SetBackgroundBrush(s.IsSelected ? _colorLineSelecetdBkg : _colorLineBkg);
                                }
                                );
                        }
                    }
                }
            }
        }


        private FileMismatch _analisys;

        private EditedLineColorizer _colorizer;

        public FileMismatch Analisys
        {
            get { return _analisys; }
            set
            {
                if (_analisys != value)
                {
                    _analisys = value;
                    // The document is switched before the colorizer gets the analysis; null clears
                    // both.
                    Document = _analisys != null ? _analisys.Document : null;
                    _colorizer.Analisys = _analisys;
                }
            }
        }

        public DifferenceViewer()
        {
            _colorizer = new EditedLineColorizer();
            // Registering the colorizer as a line transformer makes the text view call
            // ColorizeLine for each line it renders.
            TextArea.TextView.LineTransformers.Add(_colorizer);
        }

        /// <summary>
        /// Makes the text view colorize its lines again, which picks up changes to segment
        /// selection or deletion.
        /// </summary>
        internal void Redraw()
        {
            TextArea.TextView.Redraw();
        }

        #region Not implemented

        /// <summary>
        /// Find and replace is not offered in this viewer; each of these calls throws
        /// NotSupportedException.
        /// </summary>
        public override IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            throw new NotSupportedException();
        }

        public override Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition(IEditorNavigationItemsPresenter presenter)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            throw new NotSupportedException();
        }

        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            throw new NotSupportedException();
        }

        protected override void OnLineFeatureClick(int line)
        {
        }

        /// <summary>
        /// A null folding provider and a false IsInComment leave the document without folds and
        /// treat no position as a comment.
        /// </summary>
        public override Jalvador.SharedLibrary.TextEditing.FoldingProvider FoldingProvider
        {
            get { return null; }
        }

        protected override bool IsInComment(int pos)
        {
            return false;
        }
        #endregion
    }
}
