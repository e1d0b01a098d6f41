/*
 * Lets the user set a RawValueModel's text to empty, TRUE or FALSE. Each of three click handlers
 * writes a fixed string into ValueModel.RawValue. The constructor points the __spBooleanValues
 * panel's DataContext at the control itself, so its XAML bindings reach ValueModel.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.CustomControlsLib.ViewModels;

namespace Jalvador.CustomControlsLib
{
    /// <summary>
    /// Interaction logic for BooleanValueEditorControl.xaml
    /// </summary>
    public partial class BooleanValueEditorControl : UserControl
    {
        public static readonly DependencyProperty ValueModelProperty = DependencyProperty.Register("ValueModel", typeof(RawValueModel), typeof(BooleanValueEditorControl),
                 new PropertyMetadata(null));
        public RawValueModel ValueModel
        {
            get { return (RawValueModel)GetValue(ValueModelProperty); }
            set { SetValue(ValueModelProperty, value); }
        }

        public BooleanValueEditorControl()
        {
            InitializeComponent();

            __spBooleanValues.DataContext = this;
        }

        private void EmptyStringButton_Click(object sender, RoutedEventArgs e)
        {
            ValueModel.RawValue = string.Empty;
        }

        private void TrueButton_Click(object sender, RoutedEventArgs e)
        {
            // bool.ToString gives "True", which is upper-cased here to "TRUE". Each handler
            // assumes ValueModel has already been set.
            ValueModel.RawValue = true.ToString().ToUpper();
        }

        private void FalseButton_Click(object sender, RoutedEventArgs e)
        {
            ValueModel.RawValue = false.ToString().ToUpper();
        }
    }
}
