// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): the brush of a highlighting colour.
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(ITextRunConstructionContext context);

        /// <summary>The colour of the brush when it is a solid one, else null.</summary>
        public virtual Color? GetColor(ITextRunConstructionContext context)
        {
            var solid = GetBrush(context) as SolidColorBrush;
            return solid != null ? solid.Color : (Color?)null;
        }
    }

    /// <summary>A brush of one fixed colour.</summary>
    sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        readonly SolidColorBrush brush;

        public SimpleHighlightingBrush(Color color)
        {
            brush = new SolidColorBrush(color);
            brush.Freeze();
        }

        public override Brush GetBrush(ITextRunConstructionContext context)
        {
            return brush;
        }

        public override string ToString()
        {
            return brush.ToString();
        }
    }
}
