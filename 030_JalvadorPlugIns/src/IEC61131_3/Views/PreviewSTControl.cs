using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The preview of structured text a code generator made: the text (the data context) shown
    /// read-only in a fixed-width font.
    /// </summary>
    public class PreviewSTControl : UserControl
    {
        private readonly TextBox _text = new TextBox
        {
            IsReadOnly = true,
            FontFamily = new FontFamily("Consolas"),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public PreviewSTControl()
        {
            Content = _text;
            DataContextChanged += (s, e) => _text.Text = DataContext?.ToString() ?? string.Empty;
        }
    }
}
