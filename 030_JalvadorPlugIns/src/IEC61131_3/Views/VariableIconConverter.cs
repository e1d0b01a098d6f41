using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.PlugIns.IEC61131_3.Models;
using PlugInIcons = Jalvador.PlugIns.IEC61131_3.Themes.IconSet;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The icon of a variable: an input, output or in-out of a block, a structure or block
    /// instance, a global or a local variable. As a converter it gives the icon's resource key.
    /// </summary>
    public class VariableIconConverter : IValueConverter
    {
        public static ResourceKey KeyFromObject(object value)
        {
            IECObjectVariable variable = value as IECObjectVariable;
            if (variable == null)
                return null;
            if (variable.IsINOUT)
                return PlugInIcons.VarComplexInOut;
            if (variable.IsInput)
                return PlugInIcons.VarComplexIn;
            if (variable.IsOutput)
                return PlugInIcons.VarComplexOut;
            if (variable.IsComplexType)
                return PlugInIcons.VarComplexMid;
            if (variable.IsGlobal)
                return PlugInIcons.GlobalVariables;
            return PlugInIcons.LocalVariables;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return KeyFromObject(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
