/*
 * Builds an AvalonDock Theme object from a theme name for WPF bindings. The converter parameter is
 * a format string which, once the name is put into it, must give "assembly;type". That assembly is
 * loaded, the type is looked up and an instance is created by reflection. Any other input shape
 * gives UnsetValue, and converting back does nothing.
 */
using AvalonDock.Themes;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Themes
{
    public class AvalonDockThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            string themeName = value?.ToString();

            if (!string.IsNullOrEmpty(format) && !string.IsNullOrEmpty(themeName))
            {
                // Example: parameter "{0}Asm;Ns.{0}Theme" with value "Dark" gives
                // "DarkAsm;Ns.DarkTheme", which splits into two parts; any other part count falls
                // through to UnsetValue.
                string[] csv = string.Format(format, themeName).Split(';');
                if (csv.Length == 2)
                {
                    Assembly assembly = Assembly.Load(csv[0]);
                    Type themeType = assembly.GetType(csv[1]);
                    if (themeType != null)
                    {
                        Theme theme = (Theme)Activator.CreateInstance(themeType);
                        if (theme != null)
                            return theme;
                    }
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public static readonly AvalonDockThemeConverter Instance = new AvalonDockThemeConverter();
    }
}
