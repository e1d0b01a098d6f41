/*
 * Shows a list of strings for picking one value, with the list and the model being edited exposed
 * as dependency properties. The constructor sets the __lbEnumeratedValues list box's DataContext
 * to the control itself. Its XAML bindings therefore read EnumeratedValues and SelectedValueModel
 * from here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CustomControlsLib.ViewModels;

namespace Jalvador.CustomControlsLib
{
    /// <summary>
    /// Interaction logic for EnumeratedValuesEditorControl.xaml
    /// </summary>
    public partial class EnumeratedValuesEditorControl : UserControl
    {
        public static readonly DependencyProperty SelectedValueModelProperty = DependencyProperty.Register("SelectedValueModel", typeof(RawValueModel), typeof(EnumeratedValuesEditorControl),
                 new PropertyMetadata(null));
        public RawValueModel SelectedValueModel
        {
            get { return (RawValueModel)GetValue(SelectedValueModelProperty); }
            set { SetValue(SelectedValueModelProperty, value); }
        }
        
        public static readonly DependencyProperty EnumeratedValuesProperty = DependencyProperty.Register("EnumeratedValues", typeof(List<string>), typeof(EnumeratedValuesEditorControl),
                 new PropertyMetadata(null));
        public List<string> EnumeratedValues
        {
            get { return (List<string>)GetValue(EnumeratedValuesProperty); }
            set { SetValue(EnumeratedValuesProperty, value); }
        }

        public EnumeratedValuesEditorControl()
        {
            InitializeComponent();

            // Set after InitializeComponent, because that call creates the named list box.
            __lbEnumeratedValues.DataContext = this;
        }
    }
}
