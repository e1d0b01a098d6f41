/*
 * Markup extension that supplies every value of the enum type given to its constructor, via
 * Enum.GetValues, as a list source.
 */
using System;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary.Converters
{
    public class EnumToItemsSource : MarkupExtension
    {
        private readonly Type _type;
        public EnumToItemsSource(Type type) => _type = type;
        public override object ProvideValue(IServiceProvider serviceProvider) => Enum.GetValues(_type);
    }
}
