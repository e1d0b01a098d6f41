/*
 * Turns a bound item group into the text of its default action for display. Any value that is not
 * an IItemGroup, an empty or null description, or an exception from the registry all give the same
 * double-click prompt. ConvertBack writes nothing back to the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    // Display the default description action for an item group.
    public class ItemGroupActionDescriptionConverter : Singleton<ItemGroupActionDescriptionConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IItemGroup group = value as IItemGroup;
            if (group == null)
            {
                return MotionPerfect.LocalResources.StringTable.ttDoubleClickToAddNewProgram;
            }

            try
            {
                string description = ItemGroupUIFactoryRegistry.DefaultGroupActionDescription(group);
                // Null and empty descriptions both fall back to the prompt, so the bound text is
                // never blank.
                return string.IsNullOrEmpty(description) ? MotionPerfect.LocalResources.StringTable.ttDoubleClickToAddNewProgram : description;
            }
            catch (Exception)
            {
                // Silently ignore errors 
                return MotionPerfect.LocalResources.StringTable.ttDoubleClickToAddNewProgram;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source value as it is.
            return Binding.DoNothing;
        }
    }
}
