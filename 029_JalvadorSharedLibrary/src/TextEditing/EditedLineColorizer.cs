/*
 * Highlights the background of editor lines that hold unapplied edits, using the entries of a
 * shared EditAccumulator. For each line AvalonEdit renders, ColorizeLine scans every edit and
 * paints the whole line when an Add or Change entry points at it. The color comes from the editor
 * color scheme once per type, with a faint translucent black as the fallback, and can be
 * overridden per instance.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    ///   Interleave with program source to indicate programming lines where 
    ///    controller and jalvador file differ
    /// </summary>
    public class EditedLineColorizer : DocumentColorizingTransformer
    {
        public static HighlightingColor s_colorLineBkg;
        public HighlightingColor _colorLineBkg;
        EditAccumulator _edits;

        /// <summary>
        /// Runs once for all instances; if the scheme has no "Common"/"UnappliedChanges" entry,
        /// black with alpha 32 of 255 is used.
        /// </summary>
        static EditedLineColorizer()
        {
            var c = EditorColorScheme.Instance.GetColor("Common", "UnappliedChanges");
            if (c != null)
                s_colorLineBkg = c;
            else
            {
#pragma warning disable IDE0017 // Simplify object initialization
                s_colorLineBkg = new HighlightingColor();
#pragma warning restore IDE0017 // Simplify object initialization
                s_colorLineBkg.Background = new SolidColorHighlightingBrush(Color.FromArgb(32, 0, 0, 0));
            }
        }

        public EditedLineColorizer(EditAccumulator edits)
        {
            if (edits == null)
                throw new ArgumentNullException("edits");

            _edits = edits;
            _colorLineBkg = s_colorLineBkg;
        }

        protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
        {
            // DocumentLine.LineNumber is 1-based while edit entries are 0-based; line number 5 is
            // matched against _lineEditor 4.
            int lineNumber = line.LineNumber - 1; // use 0 based indexing

            foreach (var edit in _edits.Edits)
            {
                // Remove and DocumentReplace entries are not highlighted; several matching entries
                // only repaint the same line with the same brush.
                if (edit._type == EditAccumulator.EditType.Add || edit._type == EditAccumulator.EditType.Change)
                {
                    if (edit._lineEditor == lineNumber)
                    {
                        var brush = _colorLineBkg.BackgroundBrush();
                        // A color without a background brush leaves the line unpainted.
                        if (brush != null)
                            base.ChangeLinePart(line.Offset, line.Offset + line.Length,
                                element => { element.TextRunProperties.SetBackgroundBrush(brush); });
                    }
                }
            }
        }

        public HighlightingColor ColorTextBackground
        {
            get { return _colorLineBkg; }
            // Assigning null restores the shared default from the static constructor, so
            // _colorLineBkg never stays null.
            set
            {
                if (value == null)
                    _colorLineBkg = s_colorLineBkg;
                else
                    _colorLineBkg = value;
            }
        }
    }
}
