using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// The annotation shown at the end of a line that is longer than the controller allows.
    /// </summary>
    public class LineLengthExceededMessage : Border
    {
        public LineLengthExceededMessage()
        {
            Background = Brushes.LightYellow;
            BorderBrush = Brushes.DarkOrange;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(2);
            Child = new TextBlock { Text = Properties.Localizable.StrMaximumLengthExceededLineWasSplit };
        }
    }
}
