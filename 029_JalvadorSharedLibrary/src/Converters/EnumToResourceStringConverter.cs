/*
 * One-way WPF converter that turns an enum value into a localized string. The lookup uses the enum
 * member's name, a prefix taken from the binding parameter, and the resource manager and culture
 * fixed at construction. The culture passed in by the binding is ignored.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using Jalvador.SharedLibrary.Extensions;

namespace Jalvador.SharedLibrary.Converters
{
    public class EnumToResourceStringConverter : IValueConverter
    {
        public ResourceManager ResourceManager { get; private set; }
        public CultureInfo Culture { get; private set; }

        public EnumToResourceStringConverter(ResourceManager resourceManager, CultureInfo culture)
        {
            ResourceManager = resourceManager;
            Culture = culture;
        }

        /// <summary>
        /// A null value throws here because GetType is called on it; the binding entry point
        /// filters out null and non-enum values before calling this.
        /// </summary>
        public string Convert(object value, string prefix)
        {
            // Enum.GetName returns null when the value matches no named member, for example a
            // combined flags value.
            var enumName = Enum.GetName(value.GetType(), value);
            return ResourceManager.GetString(prefix, enumName, Culture); // eg: _operandType_EQ
        }

        #region IValueConverter Members
        object IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !value.GetType().IsEnum)
                return Binding.DoNothing;

            // A parameter that is not a string becomes a null prefix.
            return this.Convert(value, parameter as string);
        }
        object IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion IValueConverter Members
    }
}
