/*
 * Multi-binding converter that turns an event action's indent level within its action list into a
 * margin. values[0] must be the action and values[1] the list. Each side of SingleIndent is
 * multiplied by the level, so by default only the left margin grows.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class StatementIndentToMarginConverter : Singleton<StatementIndentToMarginConverter>, IMultiValueConverter
    {
        public Thickness SingleIndent { get; set; }

        public StatementIndentToMarginConverter()
        {
            SingleIndent = new Thickness(12, 0, 0, 0);
        }

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding to fall back to its default or FallbackValue.
            if (values == null || values.Length < 2)
                return DependencyProperty.UnsetValue;

            var action = values[0] as EventActionBase;
            var actionList = values[1] as EventActionList;
            if (action == null || actionList == null)
                return DependencyProperty.UnsetValue;

            // Negative levels are clamped to 0. Example: level 3 with the default 12 left gives
            // Thickness(36,0,0,0).
            int level = Math.Max(0, actionList.GetIndentLevel(action));
            return new Thickness(SingleIndent.Left * level, SingleIndent.Top * level, SingleIndent.Right * level, SingleIndent.Bottom * level);
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; no values are sent back.
            return null;
        }
    }
}
