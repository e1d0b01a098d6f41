/*
 * Converts between a StartupMode binding source and a bool, using the converter parameter as the
 * mode that a control stands for.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    public class StartupModeConverter : Singleton<StartupModeConverter>, IValueConverter
    {
        /// <summary>
        /// true converts to enum inside the binding
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">StartupMode</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            // A value or parameter that is not a StartupMode yields false; otherwise the result is
            // true only when the two modes are equal.
            StartupMode? mode = value as StartupMode?;
            if (!mode.HasValue)
                return retVal;

            StartupMode? myMode = parameter as StartupMode?;
            if (!myMode.HasValue)
                return retVal;


            return retVal = (mode == myMode);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? bval = value as bool?;
            if (!bval.HasValue)
                return System.Windows.Data.Binding.DoNothing;

            StartupMode? myMode = parameter as StartupMode?;
            if (!myMode.HasValue)
                return System.Windows.Data.Binding.DoNothing;


            // Only true writes the parameter's mode back. False and non-bool input return
            // Binding.DoNothing, so a control turning off leaves the source as it is.
            if (bval.Value)
                return myMode;


            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
