/*
 * Lets designers and property grids convert a CellLocation to and from text through the
 * Serializers helpers.
 */
using System;
using System.Globalization;
using System.Windows.Forms.Layout;
using System.ComponentModel;

namespace Jalvador.HMI.Support {

    public class CellLocationTypeConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return (sourceType == typeof(string) ||
                base.CanConvertFrom(context, sourceType));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            string s = value as string;

            if (s != null) {
                CellLocation l = new CellLocation();

                // A string that fails to parse gives null instead of throwing.
                if (!Serializers.TryParseCellLocation(s, ref l)) { return null; }

                return l;
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {

            if (value is CellLocation) {
                // Any CellLocation value is serialized with ',' as separator, whatever
                // destinationType asks for.
                return Serializers.SerializeCellLocation((CellLocation)value, ',');
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
