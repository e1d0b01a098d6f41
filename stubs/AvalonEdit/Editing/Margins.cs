// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): the line-number margin and the dotted separator line.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>Would show the line numbers; draws nothing here.</summary>
    public class LineNumberMargin : AbstractMargin
    {
        /// <summary>The project's own addition to its editor build: added to each line number shown.</summary>
        public int NumberOffset { get; set; }
    }

    /// <summary>The thin dotted line between the margins and the text.</summary>
    public static class DottedLineMargin
    {
        static readonly object tag = new object();

        public static UIElement Create()
        {
            return new Line
            {
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = 1,
                StrokeDashArray = { 0, 2 },
                Stretch = Stretch.Fill,
                StrokeThickness = 1,
                Margin = new Thickness(2, 0, 2, 0),
                Tag = tag
            };
        }

        public static bool IsDottedLineMargin(UIElement element)
        {
            var line = element as Line;
            return line != null && line.Tag == tag;
        }
    }
}
