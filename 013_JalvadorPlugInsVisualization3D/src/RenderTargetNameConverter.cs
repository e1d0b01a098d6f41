/*
 * Builds a diagnostic label for a tree entry from two bound values: a RenderTargetProxy first and
 * a name string second.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.Visualization3D
{
	public class RenderTargetNameConverter : IMultiValueConverter
	{
		public static readonly RenderTargetNameConverter Instance = new RenderTargetNameConverter();

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// With fewer than two values the target is left unchanged, and a null first value
			// shows nothing.
			if (values == null || values.Length < 2)
				return Binding.DoNothing;

			if (values[0] == null)
				return null;

			var proxy = values[0] as TreeViewWindow.RenderTargetProxy;

			if (proxy == null)
				return "?" + values[0].GetType().Name;

			var target = proxy.Target;

			if (target == null)
				return "?" + proxy.GetType().Name + " (null)";

			ISpatialObject targetData = target.DataOrigin;
			string targetTypeName = target.GetType().Name;

			if (targetData == null)
				return targetTypeName + " (null)";

			if (string.IsNullOrEmpty(targetData.Name))
				return targetTypeName + " (<no name> " + targetData.GetType().Name + " #" + targetData.GetHashCode() + " (" + (proxy.Children == null ? 0 : proxy.Children.Count) + "))";

			// The quoted name comes from the second bound value. Only the data object's own name
			// decides which branch runs.
			var name = values[1] as string;
			return targetTypeName + " (\"" + name + "\" " + targetData.GetType().Name + " #" + targetData.GetHashCode() + " (" + (proxy.Children == null ? 0 : proxy.Children.Count) + "))";

		}


		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
