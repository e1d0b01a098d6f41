/*
 * Paints a filled rectangle behind each text match the editor reports, in the layer beneath the
 * text. The color comes from the shared scheme's TextMatch entry, with a fixed fallback, and can
 * be overridden per instance. Each draw pass computes the range of visible document lines and
 * skips matches outside it. Each remaining match is placed on its visual line by a binary search
 * before its column span is converted to view coordinates.
 */
using System;
using System.Collections.ObjectModel;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    public class TextMatchBackgroundDecorator : IBackgroundRenderer
    {

        private ProgramEditor _editor;


        #region class members

        /// <summary>
        /// Shared default for all instances, set once when the type is first used; assigning null
        /// to BrushTextMatch falls back to it.
        /// </summary>
        public static HighlightingColor s_colorTextMatch;
        public HighlightingColor _colorTextMatch;

        #endregion

        #region class initialection

        // class constructor
        static TextMatchBackgroundDecorator()
        {
            // Reading the scheme here creates EditorColorScheme.Instance if it does not exist yet;
            // when the Common group has no TextMatch color, a fixed opaque color is used instead.
            HighlightingColor color = EditorColorScheme.Instance.GetColor(EditorColorScheme.s_GroupID_Common,
                                                                          EditorColorScheme.s_ColorID_TextMatch);
            if (color != null)
                s_colorTextMatch = color;

            else
            {
                s_colorTextMatch = new HighlightingColor();
                s_colorTextMatch.Background =
                    new SolidColorHighlightingBrush(System.Windows.Media.Color.FromArgb(255, 39, 241, 244));
            }
        }

        public TextMatchBackgroundDecorator(ProgramEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            // Each instance starts with the shared default; BrushTextMatch can later replace it
            // for this instance only.
            _colorTextMatch = s_colorTextMatch;

            _editor = editor;

        }
        #endregion

        #region public methods

        public HighlightingColor BrushTextMatch
            {
                get { return _colorTextMatch; }
                set
                {
                    if (value == null)
                        _colorTextMatch = s_colorTextMatch;
                    else
                        _colorTextMatch = value;
                }
            }
        #endregion

        #region private implementations

        #region IBackgroundRenderer Members

        /// <summary>
        /// The Background layer puts the rectangles beneath the text rather than over it.
        /// </summary>
        KnownLayer IBackgroundRenderer.Layer
        {
            get { return KnownLayer.Background; }
        }
    
        void IBackgroundRenderer.Draw(TextView textView, System.Windows.Media.DrawingContext drawingContext)
        {
            ReadOnlyCollection<VisualLine> visualLines = textView.VisualLines;
            if (visualLines.Count == 0)
                return;

            if (visualLines.Count > 0)
            {
                // The visible range runs from the first document line of the first visual line to
                // the first document line of the last one, so matches on further lines folded into
                // that last visual line fall outside it.
                int viewStart = visualLines[0].FirstDocumentLine.LineNumber;
                int viewEnd = visualLines[visualLines.Count - 1].FirstDocumentLine.LineNumber;
                // Visual positions and VisualTop are measured from the top of the document; adding
                // the negated scroll offset converts them into coordinates in the visible view.
                System.Windows.Vector scrollOffset = -textView.ScrollOffset;

                // Stopping at the first match past viewEnd relies on TextMatches being in
                // ascending line order; a lower line listed after it would not be drawn.
                foreach (QuickTextMatch lf in _editor.TextMatches)
                {
                        if (lf.Line < viewStart)
                            continue;

                        if (lf.Line > viewEnd)
                            break;

                        var geoBuilder = new BackgroundGeometryBuilder();

                        VisualLine visualLine = GetVisualLineFor(lf, visualLines, 0, visualLines.Count - 1);

                        if (visualLine != null)
                        {
                            // get visual start point
                            System.Windows.Point visualStart =
                                _editor.TextArea.TextView.GetVisualPosition(
                                    new TextViewPosition(lf.Line, lf.Column + 1), VisualYPosition.LineTop);
                            // TextViewPosition columns start at 1, so Column is shifted by one and
                            // the end adds Length. For example, Column 4 with Length 3 spans
                            // positions 5 to 8, which covers three characters.
                            System.Windows.Point visualEnd =
                                _editor.TextArea.TextView.GetVisualPosition(
                                    new TextViewPosition(lf.Line, lf.Column + lf.Length + 1), VisualYPosition.LineTop);

                            // Only the X coordinates come from the character positions; the top
                            // and bottom of the rectangle span the full height of the visual line.
                            geoBuilder.AddRectangle(visualStart.X + scrollOffset.X, scrollOffset.Y + visualLine.VisualTop,
                                                    visualEnd.X + scrollOffset.X,
                                                    scrollOffset.Y + visualLine.VisualTop + visualLine.Height);
                            // A fresh builder is used per match, so each rectangle becomes its own
                            // geometry, filled without an outline pen.
                            var geometry = geoBuilder.CreateGeometry();
                            if (geometry != null)
                            {
                                drawingContext.DrawGeometry(_colorTextMatch.BackgroundBrush(), null,
                                                            geometry);
                            }
                        }
                    }
                }
            }
        #endregion

        // implementation
        #region implementation

        private VisualLine GetVisualLineFor(QuickTextMatch lf, ReadOnlyCollection<VisualLine> visualLines, int startVLine, int endVLine )
        {
            // Binary search over visual lines, which are in ascending document-line order, for the
            // one whose first-to-last document line range contains the match line; returns null
            // when none does.
            VisualLine vline = null;
            // A single remaining candidate is tested directly.
            if (endVLine == startVLine)
            {
                vline = visualLines[endVLine];
                if (lf.Line >= vline.FirstDocumentLine.LineNumber && lf.Line <= vline.LastDocumentLine.LineNumber)
                    return vline;
                else
                    return null;
                }

            // With two candidates left, both are tested, because splitting at mid would give the
            // same range again and the recursion would not end.
            if (endVLine - startVLine == 1)
            {
                if (lf.Line >= visualLines[startVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[startVLine].LastDocumentLine.LineNumber)
                    return visualLines[startVLine];

                if (lf.Line >= visualLines[endVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[endVLine].LastDocumentLine.LineNumber)
                    return visualLines[endVLine];

                return null;
            }

            // divide and conquer
            int mid = (endVLine + startVLine)/2;
            vline = visualLines[mid];
            int first = vline.FirstDocumentLine.LineNumber;
            int last = vline.LastDocumentLine.LineNumber;
            // Mid stays inside both halves; the range still shrinks because the two-element case
            // ends the recursion.
            if (lf.Line >= first && lf.Line <= last)
                return vline;
            else if (lf.Line <= first)
                return GetVisualLineFor(lf, visualLines, startVLine, mid);
            else
                return GetVisualLineFor(lf, visualLines, mid, endVLine);
        }
        #endregion
        #endregion
    }
}
