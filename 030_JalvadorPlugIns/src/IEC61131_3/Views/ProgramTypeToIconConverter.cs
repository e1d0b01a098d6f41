using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.PlugIns.IEC61131_3.Models;
using PlugInIcons = Jalvador.PlugIns.IEC61131_3.Themes.IconSet;
using SharedIcons = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The icon of an item of an IEC project: a program by its language (a UDFB and a sub
    /// program by their kind), a structure, enumeration or bit field type, the global defines,
    /// the bindings, a recipe, a spy list, a task or library. As a converter it gives the icon's
    /// resource key.
    /// </summary>
    public class ProgramTypeToIconConverter : IValueConverter
    {
        public static ResourceKey KeyFromValue(object value, object parameter = null)
        {
            IECObjectPOU program = value as IECObjectPOU;
            if (program != null)
            {
                bool plainLanguage = parameter is bool && (bool)parameter;
                if (!plainLanguage && program.IsUDFB)
                    return PlugInIcons.UDFB;
                if (!plainLanguage && program.IsSubProgram)
                    return SharedIcons.Function16;
                switch (program.Language)
                {
                    case POULanguage.ST: return PlugInIcons.Program_ST;
                    case POULanguage.LD: return PlugInIcons.Program_LD;
                    case POULanguage.FBD: return PlugInIcons.Program_FBD;
                    case POULanguage.SFC: return PlugInIcons.Program_SFC;
                    case POULanguage.IL: return PlugInIcons.Program_IL;
                    default: return PlugInIcons.Program_FFLD;
                }
            }
            if (value is IECObjectEnum)
                return SharedIcons.Enum_16;
            if (value is IECObjectBitField)
                return SharedIcons.BitField_16;
            if (value is IECObjectType)
                return SharedIcons.Structure;
            if (value is IECObjectGlobalDefines)
                return PlugInIcons.GlobalDefines;
            if (value is IECObjectBindings)
                return SharedIcons.BindingOn16;
            if (value is IECObjectRecipe)
                return SharedIcons.TableViewer_16;
            if (value is IECObjectSpyList)
                return SharedIcons.WatchVariables_16;
            if (value is ContainerLibrary)
                return SharedIcons.ProgramIECLibrary;
            if (value is IECContainer)
                return SharedIcons.ProgramIEC;
            if (value is IECObjectVariable)
                return VariableIconConverter.KeyFromObject(value as IECObjectVariable);
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return KeyFromValue(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
