// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a line/column position (both 1-based).

namespace ICSharpCode.AvalonEdit.Document
{
    public struct TextLocation
    {
        public static readonly TextLocation Empty = new TextLocation(0, 0);

        readonly int line;
        readonly int column;

        public TextLocation(int line, int column)
        {
            this.line = line;
            this.column = column;
        }

        public int Line { get { return line; } }
        public int Column { get { return column; } }
        public bool IsEmpty { get { return line <= 0 && column <= 0; } }

        public override bool Equals(object obj) { return obj is TextLocation && ((TextLocation)obj).line == line && ((TextLocation)obj).column == column; }
        public override int GetHashCode() { return unchecked(line * 397 ^ column); }
        public override string ToString() { return string.Format("(Line {0}, Col {1})", line, column); }
    }
}
