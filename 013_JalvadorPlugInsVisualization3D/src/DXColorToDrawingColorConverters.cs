/*
 * Two WPF value converters turn SharpDX colors into System.Windows.Media colors and back: one for
 * float-based Color4 and one for byte-based Color. Before converting, both can blend the color
 * toward black by Darken. The Color4 converter can also replace alpha with a fixed Alpha. Each has
 * a shared Instance with default settings, so changing its properties affects every binding that
 * uses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using SharpDX;

namespace Jalvador.PlugIns.Visualization3D
{
	/// <summary>
	/// Transforms SharpDX.Color4 type to System.Windows.Media.Color type.
	/// </summary>
	public class DXColor4ToDrawingColorConverter : IValueConverter
	{
		/// <summary>Converts a source to target value.</summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Color4)
			{
				Color4 c = (Color4)value;
				// A Darken of 0 skips blending. Otherwise SmoothStep eases the amount before
				// mixing with black, so 1 gives pure black.
				if (this._darken != 0)
				{
					c = Color4.SmoothStep(c, (Color4)Color.Black, _darken);
				}
				// Float channels in 0..1 are scaled to bytes. For example, Red 0.5 gives 127
				// because the cast truncates 127.5.
				return System.Windows.Media.Color.FromArgb(_overwriteAlpha ? this._byteAlpha : (byte)(255 * c.Alpha), (byte)(255 * c.Red), (byte)(255 * c.Green), (byte)(255 * c.Blue));
			}
			return DependencyProperty.UnsetValue;
		}

		/// <summary>Converts a target value to source.</summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null passes through, and a value already of the target type is returned as it is.
			// Anything other than a media Color yields UnsetValue, so the binding skips the
			// update.
			if (value == null)
				return null;

			if (value.GetType() == targetType)
				return value;

			if (!(value is System.Windows.Media.Color))
				return DependencyProperty.UnsetValue;

			System.Windows.Media.Color c = (System.Windows.Media.Color)value;
			// Here an overwritten alpha uses the clamped double _alpha, while Convert uses its
			// byte form _byteAlpha.
			return new Color4(c.R / 255f, c.G / 255f, c.B / 255f, _overwriteAlpha ? (float)this._alpha : c.A / 255f);
		}

		public float Darken { get { return this._darken; } set { this._darken = value; } }

		public bool OverwriteAlpha
		{
			get { return this._overwriteAlpha; }
			set { this._overwriteAlpha = value;	}
		}

		public double Alpha
		{
			get { return this._alpha; }
			// Keeps _alpha and _byteAlpha in step and clamps both: 1.5 becomes 1 and 255, -0.2
			// becomes 0 and 0, and 0.5 stays 0.5 with byte 127.
			set
			{
				this._alpha = value;
				if (this._alpha > 1)
				{
					this._alpha = 1;
					this._byteAlpha = 255;
				}
				else if (this._alpha < 0)
				{
					this._alpha = 0;
					this._byteAlpha = 0;
				}
				else
				{
					this._byteAlpha = (byte)(255 * this._alpha);
				}
			}
		}

		public static DXColor4ToDrawingColorConverter Instance { get { return _instance; } }
		private static DXColor4ToDrawingColorConverter _instance = new DXColor4ToDrawingColorConverter();

		private float _darken;
		private bool _overwriteAlpha;
		private double _alpha = 1;
		private byte _byteAlpha = 255;
	}

	/// <summary>
	/// Transforms SharpDX.Color type to System.Windows.Media.Color type.
	/// </summary>
	public class DXColorToDrawingColorConverter : IValueConverter
	{
		/// <summary>Converts a source to target value.</summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Color)
			{
				Color c = (Color)value;
				if (this._darken != 0)
				{
					c = Color.SmoothStep(c, Color.Black, _darken);
				}
				// Byte channels are copied unchanged, alpha included; this converter has no alpha
				// override.
				return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
			}
			return DependencyProperty.UnsetValue;
		}

		/// <summary>Converts a target value to source.</summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			if (value.GetType() == targetType)
				return value;

			if (!(value is System.Windows.Media.Color))
				return DependencyProperty.UnsetValue;

			System.Windows.Media.Color c = (System.Windows.Media.Color)value;
			// SharpDX Color takes its channels in R, G, B, A order.
			return new Color(c.R, c.G, c.B, c.A);
		}

		public float Darken { get { return this._darken; } set { this._darken = value; } }


		public static DXColorToDrawingColorConverter Instance { get { return _instance; } }
		private static DXColorToDrawingColorConverter _instance = new DXColorToDrawingColorConverter();

		private float _darken;
	}
}
