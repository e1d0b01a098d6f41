/*
 * Extends a tool offset copied from a source with a deviation that notifies only on change. It
 * re-raises X/Y/Z/Deviation or U/V/W notifications when the shared settings' millimeter or degree
 * digit count changes, so bound displays re-format.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.RoboTool.RoboData;

namespace Jalvador.PlugIns.RoboTool
{
	public class CalibResult : ToolOffset
	{
		#region New

		public double Deviation
		{
			get
			{
				return _deviation;
			}
			set
			{
				// Exact double comparison; NaN never equals itself, so assigning NaN again still
				// raises a notification.
				if (_deviation == value)
				{
					return;
				}
				_deviation = value;
				NotifyPropertyChanged("Deviation");
			}
		}

		public CalibResult(ToolOffset src) : base(src)
		{
			SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= this.OnSettingsDefault_PropertyChanged;
			SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged += this.OnSettingsDefault_PropertyChanged;
		}

		#endregion

		#region Event handler

		private void OnSettingsDefault_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "NumDigitsMillimeters_d3")
			{
				this.NotifyPropertyChanged("X");
				this.NotifyPropertyChanged("Y");
				this.NotifyPropertyChanged("Z");
				this.NotifyPropertyChanged("Deviation");
			}
			if (e.PropertyName == "NumDigitsDegrees_d2")
			{
				this.NotifyPropertyChanged("U");
				this.NotifyPropertyChanged("V");
				this.NotifyPropertyChanged("W");
			}
		}

		#endregion

		#region member

		private double _deviation;

		#endregion

	}
}
