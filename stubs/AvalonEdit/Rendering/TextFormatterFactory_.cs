// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): TextFormatterFactory_ is the project's own addition
// to its editor build (a public way to make formatted text in the editor's font, as a background renderer
// measures it).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public static class TextFormatterFactory_
    {
        /// <summary>Text as the element would show it; emSize null takes the element's font size.</summary>
        public static FormattedText CreateFormattedText(FrameworkElement element, string text, Typeface typeface, double? emSize, Brush foreground)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (text == null)
                throw new ArgumentNullException("text");
            if (typeface == null)
                throw new ArgumentNullException("typeface");
            double size = emSize ?? (double)element.GetValue(TextBlock.FontSizeProperty);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size, foreground,
                VisualTreeHelper.GetDpi(element).PixelsPerDip);
        }
    }
}
