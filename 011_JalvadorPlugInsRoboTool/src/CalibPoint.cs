/*
 * Is a robot target that adds a capture status, a matching user text and an optional deviation.
 * Each setter returns early when the value is unchanged, so change notifications fire only on real
 * changes. Each point also listens to the shared library settings. When a digit-count setting
 * changes, it re-raises notifications for its coordinates and deviation so that bound displays
 * re-format.
 */
using System.ComponentModel;
using System.Windows;
using static Jalvador.PlugIns.RoboTool.RoboData;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	public class CalibPoint : RobotTarget
	{
		#region New

		public PointStatus Status
		{
			get
			{
				return this._status;
			}
			set
			{
				if (this._status == value)
				{
					return;
				}
				this._status = value;
				// Undefined sets the localized capture prompt and Ok clears the text; any other
				// status leaves StatusText as it was.
				if (this._status == PointStatus.Undefined)
				{
					this.StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrCaptureThePoint;
				}
				else if (this._status == PointStatus.Ok)
				{
					this.StatusText = string.Empty;
				}
				this.NotifyPropertyChanged("Status");
			}
		}

		public string StatusText
		{
			get
			{
				return this._statusText;
			}
			set
			{
				if (this._statusText == value)
				{
					return;
				}
				this._statusText = value;
				this.NotifyPropertyChanged("StatusText");
			}
		}

		public double? Deviation
		{
			get
			{
				return this._deviation;
			}
			set
			{
				double? oldDeviation = this._deviation;
				double? newDeviation = value;
				// Two nullables count as equal only when both their values and their null states
				// match, so going from null to 0 is a change even though both read 0 by default.
				if ((oldDeviation.GetValueOrDefault() == newDeviation.GetValueOrDefault()) && (oldDeviation != null) == (newDeviation != null))
				{
					return;
				}
				this._deviation = value;
				this.NotifyPropertyChanged("Deviation");
			}
		}

		public CalibPoint(int number) : base(number, 0, 0, 0, 0, 0, 0, null)
		{
			this.Status = PointStatus.Undefined;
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

		/// <summary>
		/// The constructor's assignment of Undefined only runs the setter body (prompt text and
		/// notification) if Undefined differs from this starting raw value of -1.
		/// </summary>
		private PointStatus _status = (PointStatus)(-1);
		private string _statusText;
		private double? _deviation;

		#endregion
	}
}
