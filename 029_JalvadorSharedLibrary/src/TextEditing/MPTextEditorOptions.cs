using System;
using System.ComponentModel;
using ICSharpCode.AvalonEdit;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Editor options whose first indentation stop may differ from the later ones.
    /// </summary>
    public class MPTextEditorOptions : TextEditorOptions
    {
        [DefaultValue(4)]
        public virtual int FirstIndentationSize
        {
            get { return _firstIndentationSize; }
            set
            {
                if (_firstIndentationSize != value)
                {
                    _firstIndentationSize = value;
                    OnPropertyChanged("FirstIndentationSize");
                }
            }
        }

        public override string GetIndentationString(int column)
        {
            if (column < 1)
                throw new ArgumentOutOfRangeException("column", column, Localizable.StrValueMustBeAtLeast1);
            int currentIndentationSize = IndentationSize;
            // When both widths match, the stops are the normal ones, so the base behaviour
            // applies.
            if (_firstIndentationSize == currentIndentationSize)
            {
                return base.GetIndentationString(column);
            }
            if (this.ConvertTabsToSpaces)
            {
                if (_firstIndentationSize > 0)
                {
                    // The first stop is at _firstIndentationSize + 1, and later stops follow every
                    // IndentationSize after it. With first 2 and size 4: column 1 gets 2 spaces
                    // (to 3), column 2 gets 1 space, and column 4 becomes 2, giving 3 spaces (to
                    // 7).
                    if (column <= _firstIndentationSize)
                    {
                        currentIndentationSize = _firstIndentationSize;
                    }
                    else
                    {
                        column -= _firstIndentationSize;
                    }
                }
                return new string(' ', currentIndentationSize - (column - 1) % currentIndentationSize);
            }
            else
            {
                // In tab mode the first width has no effect.
                return "\t";
            }
        }
        private int _firstIndentationSize = 4;
    }
}
