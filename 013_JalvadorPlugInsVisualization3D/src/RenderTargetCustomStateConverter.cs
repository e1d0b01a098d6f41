/*
 * Maps a render target to MapMatchTo when its CombinedCustomState has every bit of State and of a
 * long converter parameter set, and to MapNoMatchTo otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.Visualization3D
{
	internal class RenderTargetCustomStateConverter : IValueConverter
	{
		public static readonly RenderTargetCustomStateConverter Instance = new RenderTargetCustomStateConverter();

		public long State { get; set; }
		public object MapMatchTo { get; set; }
		public object MapNoMatchTo { get; set; }

		#region IValueConverter Member

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var target = value as IRenderTarget;

			if (target == null)
				return DependencyProperty.UnsetValue;

			long paramState = 0;
			// A parameter that is not a boxed long, such as an int, counts as 0.
			if (parameter is long)
				paramState = (long)parameter;
			// Example: State 0b0101 and parameter 0b0010 require 0b0111, so a combined state of
			// 0b1111 matches and 0b0101 does not. A mask of 0 always matches.
			if (((paramState | this.State) & target.CombinedCustomState) == (paramState | this.State))
				return this.MapMatchTo;

			return this.MapNoMatchTo;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: DoNothing leaves the source untouched.
			return Binding.DoNothing;
		}
		#endregion
	}
}
