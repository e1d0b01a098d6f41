/*
 * Converts colours between WPF media colours and GDI+ drawing colours for data binding, copying
 * the alpha, red, green and blue channels unchanged. Convert picks its direction from ForwardType
 * and ConvertBack picks it from BackwardType. The two static instances are mirror images, so
 * DrawingToWpf turns a drawing colour into a media colour and turns it back again on the reverse
 * path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class ColorTypeConverter : IValueConverter
	{
		public static readonly ColorTypeConverter DrawingToWpf = new ColorTypeConverter {ForwardType = typeof (System.Windows.Media.Color), BackwardType = typeof (System.Drawing.Color)};
		public static readonly ColorTypeConverter WpfToDrawing = new ColorTypeConverter {ForwardType = typeof (System.Drawing.Color), BackwardType = typeof (System.Windows.Media.Color)};

		public Type ForwardType { get; set; }
		public Type BackwardType { get; set; }

		/// <summary>
		/// The targetType argument is ignored. A ForwardType other than the two colour types gives
		/// UnsetValue, which makes the binding fall back to its default.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (ForwardType == typeof (System.Windows.Media.Color)) return ToMediaColor(value);
			if (ForwardType == typeof (System.Drawing.Color)) return ToDrawingColor(value);
			return DependencyProperty.UnsetValue;
		}

		public static object ToMediaColor(object value)
		{
			if (value is System.Windows.Media.Color) return value;

			var color = value as System.Drawing.Color?;
			// Anything else, including null or a boxed value of another type, yields UnsetValue
			// rather than throwing.
			if (value == null || color == null) return DependencyProperty.UnsetValue;

			var drawingColor = color.Value;
			return System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (BackwardType == typeof (System.Windows.Media.Color)) return ToMediaColor(value);
			if (BackwardType == typeof (System.Drawing.Color)) return ToDrawingColor(value);
			return DependencyProperty.UnsetValue;
		}

		public static object ToDrawingColor(object value)
		{
			if (value is System.Drawing.Color) return value;

			var color = value as System.Windows.Media.Color?;
			if (value == null || color == null) return DependencyProperty.UnsetValue;

			var wpfColor = color.Value;
			// For example, a media colour with A=255, R=10, G=20, B=30 becomes a drawing colour
			// with the same four bytes.
			return System.Drawing.Color.FromArgb(wpfColor.A, wpfColor.R, wpfColor.G, wpfColor.B);
		}
	}
}
