/*
 * Shows a SharpDX Vector3 as a frozen SolidColorBrush, reading X, Y and Z as red, green and blue,
 * and turns a brush back into a Vector3. Darken blends toward black before the brush is built.
 * When OverwriteAlpha is set, the byte form of Alpha replaces the color's alpha.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;

using SharpDX;
using Color = SharpDX.Color;

namespace Jalvador.PlugIns.Visualization3D
{
	public class Vector3ToBrushConverter : Singleton<Vector3ToBrushConverter>, IValueConverter
	{
		private double _alpha = 1;
		private byte _byteAlpha = 255;

		/// <summary>Darken factor (0..1)</summary>
		public float Darken { get { return this._darken; } set { this._darken = value; } }

		public bool OverwriteAlpha
		{
			get { return this._overwriteAlpha; }
			set { this._overwriteAlpha = value; }
		}

		public double Alpha
		{
			get { return this._alpha; }
			set
			{
				this._alpha = value;
				// Only the byte is clamped; for example, 1.5 keeps _alpha at 1.5 but applies 255.
				if (this._alpha > 1)
					this._byteAlpha = 255;
				else if (this._alpha < 0)
					this._byteAlpha = 0;
				else
					this._byteAlpha = (byte)(255 * this._alpha);
			}
		}

		private float _darken;
		private bool _overwriteAlpha;

		/// <summary>Converts a source to target value.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Vector3)
			{
				// Components in 0..1 become bytes in 0..255, so (1, 0.5, 0) gives red 255 and
				// green about 127.
				Color drawingColor = new Color((Vector3)value);
				if (this._darken != 0)
				{
					drawingColor = Color.SmoothStep(drawingColor, Color.Black, _darken);
				}

				SolidColorBrush mediaColor = new SolidColorBrush()
				{
					Color = new System.Windows.Media.Color()
					{
						A = _overwriteAlpha ? this._byteAlpha : drawingColor.A,
						R = drawingColor.R,
						G = drawingColor.G,
						B = drawingColor.B
					}
				};
				// Freezing makes the brush read-only, which lets WPF skip change tracking and use
				// it across threads.
				mediaColor.Freeze();
				return mediaColor;
			}
			return DependencyProperty.UnsetValue;
		}

		/// <summary>Converts a target value to source.
		/// </summary>

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			if (value.GetType() == targetType)
				return value;

			if (!(value is SolidColorBrush))
				return DependencyProperty.UnsetValue;

			var brush = value as SolidColorBrush;
			if (brush == null)
			{
				return DependencyProperty.UnsetValue;
			}

			var mediaColor = brush.Color;
			// Alpha is dropped, and each byte is divided by 255, so 255 gives 1 and 128 gives
			// about 0.502.
			return new Vector3(mediaColor.R / 255f, mediaColor.G / 255f, mediaColor.B / 255f);
		}
	}
}
