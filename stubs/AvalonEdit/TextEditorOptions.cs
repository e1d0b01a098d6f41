// Stands in for AvalonEdit (ICSharpCode.AvalonEdit): the editing options of a TextEditor.
using System;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions : INotifyPropertyChanged
    {
        int indentationSize = 4;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged; derived option classes call it from their setters.</summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Whether a paste of a whole copied line goes in above the caret line.</summary>
        public virtual bool PasteWholeLine { get; set; }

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
