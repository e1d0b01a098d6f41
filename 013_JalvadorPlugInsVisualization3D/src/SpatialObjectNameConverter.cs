/*
 * Labels any object for display: its type name, then the spatial object's name in quotes or "<no
 * name>", and its hash code in braces.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D
{
	public class SpatialObjectNameConverter : Singleton<SpatialObjectNameConverter>, IValueConverter
	{

		/// <summary>Converts a source to target value.</summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return "<null>";

			var valueTypeName = value.GetType().Name;
			var data = value as ISpatialObject;
			if (data == null)
				return "? " + valueTypeName;

			if (string.IsNullOrEmpty(data.Name))
				return valueTypeName + " (<no name> {" + data.GetHashCode() + "})";
			// Example: a Joint named "Arm" with hash code 42 gives Joint ("Arm" {42}).
			return valueTypeName + " (\"" + data.Name + "\" {" + data.GetHashCode() + "})";
		}

		/// <summary>Converts a target value to source.</summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Display only; DoNothing leaves the source unchanged.
			return Binding.DoNothing;
		}
	}
}
