// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): a named colour/font of a highlighting definition.
using System.Windows;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingColor
    {
        public string Name { get; set; }
        public HighlightingBrush Foreground { get; set; }
        public HighlightingBrush Background { get; set; }
        public FontWeight? FontWeight { get; set; }
        public FontStyle? FontStyle { get; set; }

        public override string ToString()
        {
            return "[HighlightingColor " + Name + "]";
        }
    }
}
