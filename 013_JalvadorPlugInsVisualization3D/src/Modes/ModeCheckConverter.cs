using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
	/// <summary>
	/// Checks a pick window's mode button: the multi-binding's values are the mode (TViewMode) and its
	/// pick mode (TMode); the button is checked when the pick mode equals the converter parameter
	/// (a TMode or its name). Checking a button gives the parameter back as the pick mode.
	/// </summary>
	public class ModeCheckConverter<TMode, TViewMode> : IMultiValueConverter
		where TMode : struct
		where TViewMode : IViewMode
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var mode = values.OfType<TMode>().Cast<TMode?>().FirstOrDefault();
			var expected = ToMode(parameter);
			return mode.HasValue && expected.HasValue && mode.Value.Equals(expected.Value);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			var expected = ToMode(parameter);
			return targetTypes.Select(t => value is bool check && check && expected.HasValue && t == typeof(TMode) ? (object)expected.Value : Binding.DoNothing).ToArray();
		}

		static TMode? ToMode(object parameter)
		{
			if (parameter is TMode mode)
				return mode;
			if (parameter is string name && Enum.TryParse(name, out TMode parsed))
				return parsed;
			return null;
		}
	}
}
