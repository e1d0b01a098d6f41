using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// The editors' own additions to AvalonEdit's editor, text area and undo stack.
    /// </summary>
    public static class TextEditorExtensions
    {
        /// <summary>
        /// Scrolls the editor so that the given 1-based line and column are in view.
        /// </summary>
        public static void EnsurePositionVisible(this TextEditor editor, int line, int column)
        {
            if (editor == null || editor.Document == null)
                return;
            // Positions past the document end are clamped to its last line.
            line = Math.Max(1, Math.Min(line, editor.Document.LineCount));
            editor.ScrollTo(line, Math.Max(1, column));
        }

        /// <summary>
        /// Selects the given segments; several segments are selected as the range that surrounds
        /// them, and no segments clear the selection.
        /// </summary>
        public static void SetSelection(this TextArea textArea, IEnumerable<ISegment> segments)
        {
            var list = segments?.Where(s => s != null).ToList();
            if (list == null || list.Count == 0)
            {
                textArea.ClearSelection();
                return;
            }
            int start = list.Min(s => s.Offset);
            int end = list.Max(s => s.EndOffset);
            textArea.Selection = Selection.Create(textArea, start, end);
        }

        /// <summary>
        /// Closes every undo group still open, so that what they hold becomes one undo step each.
        /// </summary>
        public static void EndOpenedUndoGroups(this UndoStack undoStack)
        {
            while (true)
            {
                try
                {
                    undoStack.EndUndoGroup();
                }
                catch (InvalidOperationException)
                {
                    // no group is open any more
                    break;
                }
            }
        }
    }
}
