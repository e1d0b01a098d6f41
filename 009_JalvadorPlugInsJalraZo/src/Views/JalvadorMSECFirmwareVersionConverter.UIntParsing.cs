/*
 * One-way multi-binding converter that formats two bound values as "base.sub" version text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.JalraZo.Views
{
	internal class JalvadorMSECFirmwareVersionConverter : Singleton<JalvadorMSECFirmwareVersionConverter>, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			// A null array or fewer than two values leaves the target unchanged.
			if (values == null || values.Length < 2) {
				return Binding.DoNothing;
			}

			string baseVerString = values[0].ToString();
			string subVerString = values[1].ToString();

			uint baseVer = 0;
			uint subVer = 0;

			// Both values must parse as unsigned integers.
			if (!uint.TryParse(baseVerString, out baseVer)) {
				return Binding.DoNothing;
			}
			else {
				if (!uint.TryParse(subVerString, out subVer)) {
					return Binding.DoNothing;
				}
			}

			// we don't want to overflow subVer
			subVer &= 0x000000FF;

			// Only the low byte of sub is kept, so 5 and 300 give "5.44".
			return string.Format("{0}.{1}", baseVer, subVer);
		}

		public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
		{
			return new Object[] { Binding.DoNothing };
		}
	}
}
