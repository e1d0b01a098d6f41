#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#endregion

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Expects a double in values[0], a ToolValueState in values[1] and the stored Type as
    /// parameter. Shows status text for Failed or Fetching, otherwise the value formatted by the
    /// current presenter or invariantly.
    /// </summary>
    public class ValueAndStateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Gets or sets the converter provider.
        /// The Converter will call ConverterProvider's Convert(object value, Type targetType, object? currentScriptName, CultureInfo culture) function.
        /// </summary>
        /// <value>
        /// The converter provider.
        /// </value>
        public IToolWithSelectablePresenter? ConverterProvider { get; set; }

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else it will use the default value.A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.
        /// </returns>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a Type parameter the binding gets UnsetValue and falls back.
            var conversionTuple = parameter as System.Type;
            if (conversionTuple == null)

            {
                return DependencyProperty.UnsetValue;
            }
            var storedType = conversionTuple;

            // validate args
            if (values == null || values.Length < 2)
            {
                return DependencyProperty.UnsetValue;
            }

            // UnsetValue lets the binding use FallbackValue or the default while a source is
            // missing or of the wrong type.
            if (values[0] is not double value || values[1] is not ToolValueState state)
            {
                return DependencyProperty.UnsetValue;
            }

            // State wins over the value, so a failed or pending fetch never shows a number.
            switch (state)
            {
                case ToolValueState.Failed:
                    return Properties.Localizable.StrFailed;
                case ToolValueState.Fetching:
                    return Properties.Localizable.StrFetching___;
                default:
                    {
                        if (ConverterProvider == null)
                        {
                            return ValueToInvariantStringConverter.ConvertToString(value);
                        }

                        // return a display friendly version of the value
                        var processedValue = ConverterProvider.CurrentValuePresenter.Convert((object)value, typeof(string), new Tuple<Type, bool>(storedType, false), culture);
                        return processedValue.ToString();
                    }
            }
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to.The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only string input bound back to a double first source is handled; anything else
            // returns null.
            if (value is not string stringValue)
            {
                return null;
            }

            if (targetTypes == null || targetTypes.Length < 1 || targetTypes[0] != typeof(double))
            {
                return null;
            }

            // 1. If using presenter, convert the presentation-formatted string to the data value.
            if (ConverterProvider != null)
            {
                // Only the value source gets a result; the state source receives nothing back.
                object toRet = ConverterProvider.CurrentValuePresenter.ConvertBack(stringValue, typeof(double), null, culture);

                return new object[] { toRet };
            }

            // 2. Otherwise convert the invariant-formatted string to the data value.
            if (!ValueToInvariantStringConverter.ConvertFromString(stringValue, out double doubleValue))
            {
                return null;
            }

            return new object[] { doubleValue };
        }

        #endregion
    }
}
