/*
 * One-way binding converter that reads the value of an XElement or XAttribute and converts it to
 * the binding's target type.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.Xml.Linq;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class LinqToXmlConverter : Singleton<LinqToXmlConverter>, IValueConverter
    {
        /// <summary>
        /// Any other source value yields Binding.DoNothing, which leaves the target's current value
        /// in place.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var element = value as XElement;
            if (element != null)
                return element.GetValueOrNull(targetType);
            var attribute = value as XAttribute;
            if (attribute != null)
                return attribute.GetValueOrNull(targetType);

            return Binding.DoNothing;
        }

        /// <summary>
        /// Edits are never written back to the XML.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
