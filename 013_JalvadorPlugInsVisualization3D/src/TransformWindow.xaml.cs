/*
 * Holds a translation and a rotation, each as three double dependency properties that start at 0.0
 * and can be bound from XAML. Hyperlink clicks routed to one shared handler step the rotation
 * angles, and the OK button ends the dialog with a true result.
 */
using System.Windows;
using System.Windows.Documents;
using Jalvador.Themes;

namespace Jalvador.PlugIns.Visualization3D
{
    public partial class TransformWindow : TWindow
    {
        /// <summary>
        /// Registered with PropertyMetadata(0.0), so each value reads as zero until set; the other
        /// five registrations follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty TranslationXProperty =
            DependencyProperty.Register("TranslationX", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslationYProperty =
            DependencyProperty.Register("TranslationY", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslationZProperty =
            DependencyProperty.Register("TranslationZ", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationXProperty =
            DependencyProperty.Register("RotationX", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationYProperty =
            DependencyProperty.Register("RotationY", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationZProperty =
            DependencyProperty.Register("RotationZ", typeof(double), typeof(TransformWindow), new PropertyMetadata(0.0));

        /// <summary>
        /// Bindings and styles call SetValue directly and bypass this wrapper, so logic added to a
        /// setter here would not run for them.
        /// </summary>
        public double TranslationX
        {
            get { return (double)GetValue(TranslationXProperty); }
            set { SetValue(TranslationXProperty, value); }
        }
        public double TranslationY
        {
            get { return (double)GetValue(TranslationYProperty); }
            set { SetValue(TranslationYProperty, value); }
        }
        public double TranslationZ
        {
            get { return (double)GetValue(TranslationZProperty); }
            set { SetValue(TranslationZProperty, value); }
        }
        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
        }
        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }
        public double RotationZ
        {
            get { return (double)GetValue(RotationZProperty); }
            set { SetValue(RotationZProperty, value); }
        }

        public TransformWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Only Hyperlink senders are handled; other senders are ignored.
        /// </summary>
        private void OnSteppAdd_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink link)
            {
                // The parameter packs axis and step together: the last character picks the axis
                // and the rest is the step, so "15X" adds 15 to RotationX and "-15Z" subtracts 15
                // from RotationZ.
                var s = link.CommandParameter.ToString();
                // Any other last character leaves every value unchanged, and translations are
                // never changed by this handler.
                switch (s[s.Length - 1])
                {
                    case 'X':
                        // double.Parse follows the current culture, so a decimal separator in the
                        // parameter must match it.
                        RotationX += double.Parse(s.Substring(0, s.Length - 1));
                        break;
                    case 'Y':
                        RotationY += double.Parse(s.Substring(0, s.Length - 1));
                        break;
                    case 'Z':
                        RotationZ += double.Parse(s.Substring(0, s.Length - 1));
                        break;
                }
            }
        }
    }
}
