using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The background (or, with Foreground set, the foreground) brush of a watched value from its
    /// state alone, as the watch tool's current value presenter gives it; the default brush when
    /// the presenter gives none.
    /// </summary>
    public class WatchToolBackgroundForegroundConverter : BackgroundForegroundConverter, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ToolValueState state))
            {
                return DefaultBrush;
            }
            IToolValueConverter presenter = ConverterProvider?.CurrentValuePresenter;
            Brush brush = presenter == null ? null :
                          Foreground ? presenter.ForegroundColorFor(null, state, false, false) :
                                       presenter.BackgroundColorFor(null, state, false, false, false);
            return brush ?? DefaultBrush;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
