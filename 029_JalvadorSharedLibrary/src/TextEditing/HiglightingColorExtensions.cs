/*
 * Extension methods return the brush for a HighlightingColor's foreground or background by calling
 * GetBrush with a null context, or return null when that component is unset.
 */
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalvador.SharedLibrary.TextEditing
{
    public static class HiglightingColorExtensions
    {
        public static Brush ForegroundBrush(this HighlightingColor color)
        {
            if (color.Foreground != null)
                return color.Foreground.GetBrush(null);
            return null;
        }

        public static Brush BackgroundBrush(this HighlightingColor color)
        {
            if (color.Background != null)
                return color.Background.GetBrush(null);
            return null;
        }
    }
}
