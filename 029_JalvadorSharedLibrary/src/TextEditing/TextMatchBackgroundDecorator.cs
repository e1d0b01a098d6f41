/*
 * Paints a filled rectangle behind each of the editor's text matches on the background layer,
 * limited to matches whose lines are currently shown. The static constructor reads the match color
 * from the editor color scheme once and falls back to a fixed color. Each instance starts with
 * that shared color and can be given its own through BrushTextMatch. Draw walks the matches in
 * line order and maps each to its visual line with the binary search in GetVisualLineFor. It then
 * turns the match's start and end columns into view coordinates for the rectangle.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class TextMatchBackgroundDecorator : IBackgroundRenderer
    {
        #region Private members

        private TextEditorBase _editor;

        #endregion Private members

        #region Brush field

        /// <summary>
        /// Shared default for all instances. It is filled once in the static constructor, so a
        /// later change to the scheme does not reach this field.
        /// </summary>
        public static HighlightingColor s_colorTextMatch;

        static TextMatchBackgroundDecorator()
        {
            var BrushColor = EditorColorScheme.Instance.GetColor("Common", "TextMatch");
            if (BrushColor != null)
            {
                s_colorTextMatch = BrushColor;
            }
            else
            {
                s_colorTextMatch = new HighlightingColor();
                s_colorTextMatch.Background = new SolidColorHighlightingBrush(Color.FromArgb(255, 39, 241, 244));
            }
        }

        #endregion Brush field

        #region Constructor

        /// <summary>
        /// Creates a new TextMatchBackgroundDecorator instance
        /// </summary>
        /// <param name="editor">Editor whose text matches are highlighted.</param>
        public TextMatchBackgroundDecorator(TextEditorBase editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _colorTextMatch = s_colorTextMatch;
            _editor = editor;
        }

        #endregion Constructor

        #region Accessor

        public HighlightingColor BrushTextMatch
        {
            get
            {
                return _colorTextMatch;
            }
            // Assigning null restores the shared default instead of leaving the decorator without
            // a color for Draw.
            set
            {
                if (value != null)
                    _colorTextMatch = value;
                else
                    _colorTextMatch = s_colorTextMatch;
            }
        }

        #endregion Accessor

        #region IBackgroundRenderer Members

        public HighlightingColor _colorTextMatch;

        KnownLayer IBackgroundRenderer.Layer => KnownLayer.Background;

        /// <summary>
        /// Causes the background renderer to draw.
        /// </summary>
        /// <remarks>
        /// This method is called by the text editor as part of the rendering process.
        /// It is called between line background rendering and actual line rendering.
        /// </remarks>
        void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
        {
            ReadOnlyCollection<VisualLine> visualLines = textView.VisualLines;
            if (visualLines.Count == 0)
                return;
            if (visualLines.Count > 0)
            {
                int firstLineInView = visualLines[0].FirstDocumentLine.LineNumber;
                int lastLineInView = visualLines[visualLines.Count - 1].FirstDocumentLine.LineNumber;

                // GetVisualPosition gives document-relative coordinates, and adding the negated
                // scroll offset moves them into the viewport. For example, a point at Y 400 with
                // 300 scrolled down is drawn at Y 100.
                Vector backgroundGeometry = -textView.ScrollOffset;
                var LineMatches = _editor.TextMatches;

                // The loop stops at the first match past the last visible line. TextMatches must
                // therefore be ordered by line, or later visible matches are skipped.
                foreach (var LineFocus in LineMatches)
                {
                    if (LineFocus.Line >= firstLineInView)
                    {
                        if (LineFocus.Line > lastLineInView)
                        {
                            break; // stop rendering
                        }
                        var geoBuilder = new BackgroundGeometryBuilder();

                        VisualLine vl = GetVisualLineFor(LineFocus, visualLines, 0, visualLines.Count - 1);
                        if (vl != null)
                        {
                            // Match columns are treated as zero-based and TextViewPosition columns
                            // start at 1, hence the +1. The end position adds the match length, so
                            // column 4 with length 3 spans view columns 5 to 8.
                            var pt = _editor.TextArea.TextView.GetVisualPosition(new ICSharpCode.AvalonEdit.TextViewPosition(LineFocus.Line, LineFocus.Column + 1), VisualYPosition.LineTop);
                            var pt2 = _editor.TextArea.TextView.GetVisualPosition(new ICSharpCode.AvalonEdit.TextViewPosition(LineFocus.Line, LineFocus.Column + LineFocus.Length + 1), VisualYPosition.LineTop);

                            // Horizontal extent comes from the two column positions and vertical
                            // extent from the visual line's top and height. A wrapped visual line
                            // therefore gets a rectangle as tall as all of its rows.
                            geoBuilder.AddRectangle(pt.X + backgroundGeometry.X,
                                          backgroundGeometry.Y + vl.VisualTop,
                                          pt2.X + backgroundGeometry.X,
                                          backgroundGeometry.Y + vl.VisualTop + vl.Height);

                            Geometry geometry = geoBuilder.CreateGeometry();
                            if (geometry != null)
                            {
                                drawingContext.DrawGeometry(_colorTextMatch.BackgroundBrush(), null, geometry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the visual line within the range startVLine..endVLine (inclusive) that contains the match's line.
        /// </summary>
        /// <remarks>This method uses binary search, so it requires that the visual lines are ordered
        /// by their position in the document.</remarks>
        private VisualLine GetVisualLineFor(QuickTextMatch lf, ReadOnlyCollection<VisualLine> visualLines, int startVLine, int endVLine)
        {
            VisualLine vl = null;
            if (endVLine == startVLine)
            {
                vl = visualLines[endVLine];
                if (lf.Line >= vl.FirstDocumentLine.LineNumber && lf.Line <= vl.LastDocumentLine.LineNumber)
                {
                    return vl;
                }
                return null;
            }

            // Two-element ranges are settled directly. Their midpoint equals startVLine, so
            // recursing into halfLine..endVLine would repeat the same range forever.
            if (endVLine - startVLine == 1)
            {
                if (lf.Line >= visualLines[startVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[startVLine].LastDocumentLine.LineNumber)
                {
                    return visualLines[startVLine];
                }
                else if (lf.Line >= visualLines[endVLine].FirstDocumentLine.LineNumber && lf.Line <= visualLines[endVLine].LastDocumentLine.LineNumber)
                {
                    return visualLines[endVLine];
                }
                return null;
            }

            // The middle index stays in both halves. For indexes 0..4 the search checks index 2,
            // then narrows to 0..2 or 2..4.
            int halfLine = (endVLine + startVLine) / 2;
            vl = visualLines[halfLine];
            int startLine = vl.FirstDocumentLine.LineNumber;
            int endLine = vl.LastDocumentLine.LineNumber;
            if (lf.Line >= startLine && lf.Line <= endLine)
            {
                return vl;
            }

            // Reaching this test means the match is outside the middle visual line. Here <=
            // startLine means it lies before that line.
            if (lf.Line <= startLine)
            {
                return GetVisualLineFor(lf, visualLines, startVLine, halfLine);
            }
            else
            {
                return GetVisualLineFor(lf, visualLines, halfLine, endVLine);
            }
        }

        #endregion IBackgroundRenderer Members
    }
}
