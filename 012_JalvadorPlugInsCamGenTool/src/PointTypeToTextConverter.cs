/*
 * Turns a ProfilePointType value into its localized display text for WPF bindings. The conversion
 * runs one way only, since ConvertBack returns Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    public class PointTypeToTextConverter : Singleton<PointTypeToTextConverter>, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // value must be non-null and its text must name a ProfilePointType member, or ToString
            // or Enum.Parse throws. Members other than these three yield Binding.DoNothing.
            string pvalue = value.ToString();
                switch ((ProfilePointType)Enum.Parse(typeof(ProfilePointType), pvalue))
                {
                    case ProfilePointType.Point:
                        return Localizable.StrPoint;
                    case ProfilePointType.LineStart:
                        return Localizable.StrLineStart;
                    case ProfilePointType.LineEnd:
                        return Localizable.StrLineEnd;
                }
    
                return Binding.DoNothing;
            }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
