/*
 * Wraps a SharpDX Color in a new SolidColorBrush and reads a brush's color back into a SharpDX
 * Color. Convert can first blend the color toward black by Darken. When OverwriteAlpha is set,
 * both directions replace alpha with the byte form of Alpha.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using SharpDX;
using Color = SharpDX.Color;

namespace Jalvador.PlugIns.Visualization3D
{
	public class DxColorToBrushConverter : Singleton<DxColorToBrushConverter>, IValueConverter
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
				// Only the byte value is clamped, and _alpha keeps whatever was set. So Alpha =
				// 1.5 reads back as 1.5 while 255 is applied, and 0.25 gives byte 63.
				this._alpha = value;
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
			if (value is Color)
			{
				Color drawingColor = (Color)value;
				if (this._darken != 0)
				{
					// SmoothStep eases Darken before mixing with black; 0 skips this step and 1
					// yields black.
					drawingColor = Color.SmoothStep(drawingColor, Color.Black, _darken);
				}
				// Every call creates a fresh, unfrozen brush.
				return new SolidColorBrush()
				{
					Color = new System.Windows.Media.Color()
					{
						A = _overwriteAlpha ? this._byteAlpha : drawingColor.A,
						R = drawingColor.R,
						G = drawingColor.G,
						B = drawingColor.B
					}
				};
			}
			return DependencyProperty.UnsetValue;
		}

		/// <summary>Converts a target value to source.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			// Null passes through and a value of the target type is returned unchanged. Anything
			// but a SolidColorBrush gives UnsetValue.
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
			// With OverwriteAlpha set, the brush's own alpha is replaced by the configured byte in
			// this direction too.
			return new Color(mediaColor.R, mediaColor.G, mediaColor.B, (_overwriteAlpha ? this._byteAlpha : mediaColor.A));
		}
	}
}
