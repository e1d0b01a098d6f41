/*
 * Lamp-style control whose on/off state is the bool Status dependency property, which defaults to
 * false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class LEDIndicator : Control
    {
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status",
                                            typeof(bool),
                                            typeof(LEDIndicator));

        public bool Status
        {
            get { return (bool)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        static LEDIndicator()
        {
            // Points DefaultStyleKey at this type so a theme style supplies the visuals.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LEDIndicator), new FrameworkPropertyMetadata(typeof(LEDIndicator)));
        }
    }
}
