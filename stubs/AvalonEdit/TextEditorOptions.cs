// Stands in for AvalonEdit (ICSharpCode.AvalonEdit): the editing options of a TextEditor.
using System;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions
    {
        int indentationSize = 4;

        public bool ConvertTabsToSpaces { get; set; }
        public bool AllowScrollBelowDocument { get; set; }
        public bool AllowToggleOverstrikeMode { get; set; }

        public int IndentationSize
        {
            get { return indentationSize; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", value, "value must be positive");
                indentationSize = value;
            }
        }

        /// <summary>The indentation to insert at the column (1-based): a tab, or spaces up to the next tab stop.</summary>
        public virtual string GetIndentationString(int column)
        {
            if (column < 1)
                throw new ArgumentOutOfRangeException("column", column, "Value must be at least 1.");
            if (!ConvertTabsToSpaces)
                return "\t";
            return new string(' ', indentationSize - ((column - 1) % indentationSize));
        }
    }
}
