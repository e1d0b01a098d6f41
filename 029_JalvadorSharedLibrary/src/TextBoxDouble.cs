/*
 * A TextBox whose Text stays in step with a double Value that binds two-way by default. Text that
 * parses updates Value, and a new Value rewrites the text only when the text no longer parses to
 * that value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class TextBoxDouble : TextBox
    {
        public TextBoxDouble()
        {
            this.Text = Value.ToString();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(TextBoxDouble),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxDouble ctrl = d as TextBoxDouble;

            double txt;

            double val = (double)e.NewValue;

            // Example: with Text "1.50" and Value set to 1.5, the text is kept as typed. With
            // Value set to 2, the text becomes "2".
            if (!double.TryParse(ctrl.Text, out txt) || txt != val)
            {
                ctrl.Text = val.ToString();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            double txt;

            double val = Value;

            // Text that does not parse, such as "1." or "-", leaves Value unchanged until it
            // parses.
            if (double.TryParse(Text, out txt) && txt != val)
            {

                Value = txt;
            }
        }
    }
}
