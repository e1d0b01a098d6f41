/*
 * Builds a tree label from several bound values. The first string among the values is the name,
 * and when the ShowProgramTypeInTree setting is on, a short suffix is added for the first POUType
 * value found. Converting back is not supported: ConvertBack returns Binding.DoNothing, so the
 * binding leaves its sources unchanged.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
    using System;
    using System.Linq;
    using System.Globalization;
    using System.Windows.Data;
    using Jalvador.PlugIns.IEC61131_3.Properties;
    using Jalvador.PlugIns.IEC61131_3.Models;
    using Jalvador.BaseLib;

    public class ProgramDisplayNameConverter : Singleton<ProgramDisplayNameConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var baseName = values.FirstOrDefault(v => v is string) as string;
            if (!Settings.Default.ShowProgramTypeInTree)
                return baseName;

            // For example, "Motor" with UDFB gives "Motor (FB)". If no POUType value is bound, or
            // the type has no suffix, the plain name is returned.
            POUType? pouType = values.FirstOrDefault(v => v is POUType?) as POUType?;
            if (pouType == null)
                return baseName;

            switch (pouType)
            {
                case POUType.Main:
                    return string.Format("{0} (PRG)", baseName);
                case POUType.Action:
                    return string.Format("{0} (ACT)", baseName);
                case POUType.SubProgram:
                    return string.Format("{0} (FUN)", baseName);
                case POUType.UDFB:
                    return string.Format("{0} (FB)", baseName);
                // Types without a suffix fall back to the plain name.
                default:
                    return baseName;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { Binding.DoNothing };
        }
    }
}
