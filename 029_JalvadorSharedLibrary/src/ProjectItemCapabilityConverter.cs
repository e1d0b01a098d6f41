/*
 * Maps an IProjectItemDescriptor or IProjectItem to MapTrueTo or MapFalseTo, depending on whether
 * the capability passed as ConverterParameter is enabled. The parameter must be a
 * ProjectItemTypeCapabilities value, not a string. Any other parameter or value gives
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Simple converter for binding selectors to project item capabilities. Goes from IProjectItemDescriptor or IProjectItem to bool (true if capability PARAMETER enabled)
    /// </summary>
    public class ProjectItemCapabilityConverter
        : System.Windows.Data.IValueConverter
    {
        public object MapTrueTo { get; set; }
        public object MapFalseTo { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter of any other type, including null, skips straight to UnsetValue.
            if (parameter is ProjectItemTypeCapabilities)
            {
                var capability = (ProjectItemTypeCapabilities)parameter;

                // The descriptor test runs first, so an object implementing both interfaces is
                // checked through its own IsCapabilityEnabled.
                var idesc = value as IProjectItemDescriptor;
                if (idesc != null)
                {
                    if (!idesc.IsCapabilityEnabled(capability))
                        return MapFalseTo;
                    else
                        return MapTrueTo;
                }
                else
                {
                    var iitem = value as IProjectItem;
                    if (iitem != null)
                    {
                        // An item is judged through its Descriptor, which is used without a null
                        // check.
                        if (!iitem.Descriptor.IsCapabilityEnabled(capability))
                            return MapFalseTo;
                        else
                            return MapTrueTo;
                    }
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        // Useful shared instances

        public static ProjectItemCapabilityConverter CapabilityEnable2BoolConverter = new ProjectItemCapabilityConverter { MapTrueTo = true, MapFalseTo = false };
        /// <summary>
        /// Example: an item whose capability is enabled gives Visibility.Visible, and a disabled
        /// one gives Visibility.Collapsed.
        /// </summary>
        public static ProjectItemCapabilityConverter CapabilityEnable2VisibleCollapsedConverter = new ProjectItemCapabilityConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed };
    }
}
