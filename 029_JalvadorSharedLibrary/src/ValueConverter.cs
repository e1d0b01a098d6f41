/*
 * Multi-value converter between raw text and its display form. It hands the work to the presenter
 * exposed by ConverterProvider unless that presenter's mask is Decimal, in which case the text
 * passes through unchanged in both directions.
 */
#region

using System;
using System.Threading;
using System.Windows;
using System.Windows.Data;

#endregion

namespace Jalvador.SharedLibrary {
    public class ValueConverter : IMultiValueConverter {
        /// <summary>
        /// Gets or sets the converter provider.
        /// The Converter will call ConverterProvider's Convert(object value, Type targetType, object currentScriptName, CultureInfo culture) etc functions.
        /// </summary>
        /// <value>
        /// The converter provider.
        /// </value>
        public IToolWithSelectablePresenter ConverterProvider { get; set; }

        /// <inheritdoc/>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            //validate args
            if (values == null || values.Length < 2) {
                // Binding.DoNothing leaves the target's current value in place when the
                // MultiBinding supplies fewer than two values.
                return Binding.DoNothing;
            }

            if (values[0] is not string value || string.IsNullOrEmpty(value)) {
                return string.Empty;
            }

            // Without a Type in the second slot, the raw text is shown unformatted.
            if (values[1] is not Type storedType || storedType == null) {
                return value;
            }

            // The presenter gets the stored type wrapped in a Tuple with false and formats with
            // the current UI culture, not the culture passed in. An UnsetValue result falls back
            // to the raw text.
            if (ConverterProvider.CurrentValuePresenter.Mask != ValuePresenterMask.Decimal) {
                // return a display friendly version of the value
                object rv = ConverterProvider.CurrentValuePresenter.Convert(value, typeof(string), new Tuple<Type, bool>(storedType, false), Thread.CurrentThread.CurrentUICulture);
                return rv != DependencyProperty.UnsetValue ? rv : value;
            }
            else {
                return value;
            }
        }

        /// <inheritdoc/>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // Null becomes an empty string, and blank input comes back as a single empty string
            // without asking the presenter.
            string sValue = value != null ? value.ToString() : string.Empty;

            if (string.IsNullOrWhiteSpace(sValue)) {
                return new object[] { string.Empty };
            }

            // A presenter result of null or UnsetValue falls back to the text as typed, so
            // ConvertBack always returns a one-element array.
            if (ConverterProvider?.CurrentValuePresenter != null && ConverterProvider.CurrentValuePresenter.Mask != ValuePresenterMask.Decimal) {
                object convertedData = ConverterProvider.CurrentValuePresenter.ConvertBack(sValue, typeof(string), parameter, Thread.CurrentThread.CurrentUICulture);
                if (convertedData != null && convertedData != DependencyProperty.UnsetValue) {
                    return new object[] { convertedData };
                }
                else {
                    return new object[] { sValue };
                }
            }
            else {
                return new object[] { sValue };
            }
        }
    }
}
