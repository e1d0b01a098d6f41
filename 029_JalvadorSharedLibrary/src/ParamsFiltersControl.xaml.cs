using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ParamsFiltersControl.xaml: the filters of a drive's parameter list, a
    /// text matched against the parameter's name or number and "only values that differ from their
    /// default". A list view takes ParamsFilter as its filter and refreshes on FilterChanged.
    /// </summary>
    public partial class ParamsFiltersControl : UserControl
    {
        /// <summary>
        /// Raised when a filter changes, so the view showing the parameters refreshes.
        /// </summary>
        public event EventHandler FilterChanged;

        public ParamsFiltersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the item passes the filters. The text filter looks at items that carry a
        /// parameter description (IDriveParamValueInfo); the default filter at values
        /// (IDriveParamValue), so rows that hold no value are kept by it.
        /// </summary>
        public bool ParamsFilter(object item)
        {
            if (__cbNonDefault.IsChecked == true && item is IDriveParamValue value && value.IsValueDefault)
            {
                return false;
            }

            var text = __tbFilter.Text?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            var info = (item as IDriveParamValueInfo)?.Info;
            if (info == null)
            {
                return false;
            }
            return (info.name != null && info.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                || info.number.ToString() == text;
        }

        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
