/*
 * Chooses the DataTemplate for a switch graphic item by the prefix of its runtime type name, and
 * looks the template up from the container's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    public class SwitchGraphisDataTemplateSelector
        : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                // Prefixes are compared ignoring case. A type matching neither prefix, or a
                // container that is not a FrameworkElement, gets null.
                switch (item.GetType().Name)
                {
                    case string name when name.StartsWith("SwitchGraphicData", StringComparison.OrdinalIgnoreCase):
                        return element.FindResource("tdSwitchGraphicData") as DataTemplate;
                    case string name when name.StartsWith("CurveSwitchGraphicData", StringComparison.OrdinalIgnoreCase):
                        return element.FindResource("dtCurveSwitchGraphicData") as DataTemplate;
                }
            }
            return null;
        }
    }
}
