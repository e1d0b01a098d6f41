using System;
using System.ComponentModel;
using System.Globalization;

namespace Jalvador.U2C
{
    /// <summary>
    /// Converts a U2C_Value subclass from and to its text, so property grids and serializers can edit
    /// and store it.
    /// </summary>
    public class U2C_ValueConverter<T> : TypeConverter where T : U2C_Value, new()
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                return new T() { _stringValue = text };
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (value as U2C_Value)?._stringValue;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
