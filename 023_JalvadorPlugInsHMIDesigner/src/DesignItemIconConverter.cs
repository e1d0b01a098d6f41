using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The icon of a design or library (protected ones have their own).
    /// </summary>
    public class DesignItemIconConverter : IValueConverter
    {
        public static readonly DesignItemIconConverter Instance = new DesignItemIconConverter();

        public static ResourceKey DesignToIcon(DesignItem design)
        {
            return design?.GetIcon16();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DesignToIcon(value as DesignItem);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
