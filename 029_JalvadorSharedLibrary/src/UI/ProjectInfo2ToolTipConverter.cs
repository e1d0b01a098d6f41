/*
 * Builds a WPF tooltip string from a work-history entry: its path, then at most one connection
 * description, then its controller info, separated by newline characters. Any other input,
 * including null, yields DependencyProperty.UnsetValue, and converting back leaves the source
 * untouched.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.UI
{
    public class ProjectInfo2ToolTipConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance, so bindings can reuse one converter instead of creating their own.
        /// </summary>
        public static ProjectInfo2ToolTipConverter Instance = new ProjectInfo2ToolTipConverter();

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType,
                                       object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is IWorkHistoryEntry))
            {
                // UnsetValue makes the binding use its fallback value rather than showing an empty
                // tooltip.
                return DependencyProperty.UnsetValue;
            }

            // Convert the object into a tooltip.
            // Display the path, description, controller description.
            IWorkHistoryEntry projectInfo = value as IWorkHistoryEntry;
            StringBuilder toolTipString = new StringBuilder(512);
            toolTipString.Append(projectInfo.Path);
            toolTipString.Append('\n');

            // Prefer ConnectionUserDescription
            if (!string.IsNullOrEmpty(projectInfo.ConnectionUserDescription))
            {
                toolTipString.Append(projectInfo.ConnectionUserDescription);
                toolTipString.Append('\n');
            }
            else if (!string.IsNullOrEmpty(projectInfo.ConnectionDescription))
            {
                // Used only when the user description is null or empty, so the tooltip never shows
                // both descriptions.
                toolTipString.Append(projectInfo.ConnectionDescription);
                toolTipString.Append('\n');
            }

            // Add the ControllerInfo string
            if (!string.IsNullOrEmpty(projectInfo.ControllerInfo))
            {
                // Controller info comes last and gets no trailing newline.
                toolTipString.Append(projectInfo.ControllerInfo);
            }

            return toolTipString.ToString();
        }

        object IValueConverter.ConvertBack(object value, Type targetType,
                                           object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing leaves the source value unchanged, so the binding works one-way.
            return Binding.DoNothing;
        }

        #endregion IValueConverter Members
    }
}
