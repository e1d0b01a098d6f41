/*
 * Turns an UpdateSpeed binding into a per-option boolean: each control is true only when the bound
 * speed equals its own parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Change UpdateSpeed value to Boolean based on the given ConverterParameter
    /// </summary>
    public class UpdateSpeedToBooleanConverter : IValueConverter
    {
        public static UpdateSpeed? ParseParameter(object parameter)
        {
            // Accepts an UpdateSpeed or its exact name as a string; any other object becomes a
            // null string, which Enum.Parse rejects by throwing.
            if(!(parameter is UpdateSpeed))
            {
                var sparameter = parameter as string;
                return (UpdateSpeed)Enum.Parse(typeof(UpdateSpeed), sparameter);
            }
            return parameter as UpdateSpeed?;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var updateSpeed = ParseParameter(value);
            var parUpdateSpeed = ParseParameter(parameter);

            return updateSpeed == parUpdateSpeed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var checkedValue = value as bool?;
            var parUpdateSpeed = ParseParameter(parameter);
            // Only a true check writes the parameter's speed back; false or null returns
            // DoNothing, leaving the source unchanged.
            return  checkedValue.GetValueOrDefault() ? (object)parUpdateSpeed : Binding.DoNothing; 
        }
    }
}
