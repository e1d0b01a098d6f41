using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Shows a watched value in the format the watch tool has selected: it hands the value to the
    /// provider's current value presenter; without a provider the value is shown as it is.
    /// </summary>
    public class WatchToolValueConverter : IValueConverter
    {
        public IToolWithSelectablePresenter ConverterProvider { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IToolValueConverter presenter = ConverterProvider?.CurrentValuePresenter;
            return presenter != null ? presenter.Convert(value, targetType, parameter, culture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IToolValueConverter presenter = ConverterProvider?.CurrentValuePresenter;
            return presenter != null ? presenter.ConvertBack(value, targetType, parameter, culture) : value;
        }
    }
}
