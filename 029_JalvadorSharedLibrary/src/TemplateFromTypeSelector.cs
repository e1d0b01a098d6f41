/*
 * Picks a data template by comparing the item's exact runtime type against three configurable type
 * and template pairs, after first asking an optional parent selector. A null item gets
 * TemplateNull, and any unmatched type gets TemplateDefault.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class TemplateFromTypeSelector
        : DataTemplateSelector
    {
        public DataTemplateSelector ParentSelector { get; set; }
        public Type Type0 { get; set; }
        public DataTemplate Template0 { get; set; }
        public Type Type1 { get; set; }
        public DataTemplate Template1 { get; set; }
        public Type Type2 { get; set; }
        public DataTemplate Template2 { get; set; }
        public DataTemplate TemplateNull { get; set; }
        public DataTemplate TemplateDefault { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only a non-null template from the parent short-circuits. Otherwise selection
            // continues here, including for null items.
            if (ParentSelector != null)
            {
                var trySelect = ParentSelector.SelectTemplate(item, container);
                if (trySelect != null)
                    return trySelect;
            }

            if (item == null)
                return TemplateNull;

            var t = item.GetType();
            // Types must be equal, so derived types fall through to TemplateDefault. If two Type
            // properties are the same, the earlier one wins.
            if (t == Type0)
                return Template0;
            else if (t == Type1)
                return Template1;
            else if (t == Type2)
                return Template2;
            else
                return TemplateDefault;
        }
    }
}
