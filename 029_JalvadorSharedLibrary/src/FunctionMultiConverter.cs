using System;
using System.Text;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts multiple arguments to the input of a single static function that implements a supplied delegate
    /// </summary>
    public class FunctionMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Delegate defining the signature of a single conversion function used if IMultiValueConverter.Convert is called
        /// </summary>
        public Func<object[], object> Forward { get; set; }

        /// <summary>
        /// Without a Forward delegate, the binding keeps its current value.
        /// </summary>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Forward != null)
            {
                return Forward(values);
            }
            else
            {
                return Binding.DoNothing;
            }
        }
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// FunctionMultiConverter implemented with the static function MaxDoubles
        /// </summary>
        public static readonly FunctionMultiConverter MaxDoubleSelector = new FunctionMultiConverter()
        {
            Forward = MaxDoubles,
        };
        /// <summary>
        /// FunctionMultiConverter implemented with the static function MinDoubles
        /// </summary>
        public static readonly FunctionMultiConverter MinDoubleSelector = new FunctionMultiConverter()
        {
            Forward = MinDoubles,
        };

        /// <summary>
        /// Takes multiple object and returns the maximum of all of the objects that can be interpreted as a double
        /// </summary>
        /// <returns>The maximum double value in the array of objects</returns>
        private static Object MaxDoubles(object[] values)
        {
            // No inputs means no maximum, so the target keeps its current value.
            if (values == null || values.Length == 0) { return Binding.DoNothing; }
            // Starts at the lowest double so that any converted value replaces it.
            Double result = Double.MinValue;
            foreach (Object o in values)
            {
                try
                {
                    Double i = System.Convert.ToDouble(o);
                    if (result < i)
                    {
                        result = i;
                    }
                }
                catch (Exception)
                {
                    // One value that cannot be converted stops the whole result, and the target
                    // keeps its previous value.
                    return Binding.DoNothing;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes multiple object and returns the minimum of all of the objects that can be interpreted as a double
        /// </summary>
        /// <returns>The minimum double value in the array of objects</returns>
        private static Object MinDoubles(object[] values)
        {
            if (values == null || values.Length == 0) { return Binding.DoNothing; }
            // Starts at the highest double so that any converted value replaces it.
            Double result = Double.MaxValue;
            foreach (Object o in values)
            {
                try
                {
                    Double i = System.Convert.ToDouble(o);
                    if (result > i)
                    {
                        result = i;
                    }
                }
                catch (Exception)
                {
                    // As in MaxDoubles, one value that cannot be converted leaves the target
                    // unchanged.
                    return Binding.DoNothing;
                }
            }
            return result;
        }
    }
}
