/*
 * Multi-binding converter that finds, by the name in values[0], a content host in the page editor
 * taken from the context in values[1]. It then reports whether that host's content is an instance
 * of the Type passed as parameter. The three shared instances map the result to true/false,
 * Visible/Collapsed or Collapsed/Visible. A missing input or an unfound host yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class TypeCheckMultiConverter : IMultiValueConverter
    {
        public static IMultiValueConverter ToTrueFalse = new TypeCheckMultiConverter();
        public static IMultiValueConverter ToVisibleCollapsed = new TypeCheckMultiConverter { OnMatch = Visibility.Visible, OnNoMatch = Visibility.Collapsed };
        public static IMultiValueConverter ToCollapsedVisible = new TypeCheckMultiConverter { OnMatch = Visibility.Collapsed, OnNoMatch = Visibility.Visible };

        /// <summary>
        /// Match and no-match results are objects, so they can hold either booleans or Visibility
        /// values.
        /// </summary>
        public object OnMatch { get; set; } = true;

        public object OnNoMatch { get; set; } = false;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var expectedType = parameter as Type;
            if (expectedType != null && values != null && values.Length > 1)
            {
                var contentName = values[0] as string;
                if (contentName != null)
                {
                    var context = values[1] as IValidatorInEditorContext;
                    if (context != null)
                    {
                        // The direct cast throws InvalidCastException if PageHost is not a
                        // ContentHost.
                        var host = ((ContentHost)context.PageEditor.PageHost).Editor.FindHostByContentName(contentName);
                        if (host != null)
                        {
                            // IsInstanceOfType also accepts derived types; null content counts as
                            // no match.
                            return expectedType.IsInstanceOfType(host.Content) ? OnMatch : OnNoMatch;
                        }
                    }
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only.
            return null;
        }
    }
}
