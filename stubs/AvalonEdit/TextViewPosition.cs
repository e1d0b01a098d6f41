// Stands in for AvalonEdit (ICSharpCode.AvalonEdit): a caret position: line, column and visual column.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit
{
    public struct TextViewPosition
    {
        int line, column, visualColumn;

        public TextViewPosition(int line, int column, int visualColumn)
        {
            this.line = line;
            this.column = column;
            this.visualColumn = visualColumn;
        }

        public TextViewPosition(int line, int column)
            : this(line, column, -1)
        {
        }

        public TextViewPosition(TextLocation location, int visualColumn)
            : this(location.Line, location.Column, visualColumn)
        {
        }

        public TextViewPosition(TextLocation location)
            : this(location.Line, location.Column, -1)
        {
        }

        public int Line { get { return line; } set { line = value; } }
        public int Column { get { return column; } set { column = value; } }
        internal int VisualColumn { get { return visualColumn; } }

        public override string ToString()
        {
            return string.Format("[TextViewPosition Line={0} Column={1} VisualColumn={2}]", line, column, visualColumn);
        }
    }
}
