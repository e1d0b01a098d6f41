using Jalvador.SharedLibrary.XSD;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	///   Historical alarm is a PDO, read only variable. This is a sub-class from alarm.
	/// </summary>
	public class HistoricalAlarm : Alarm
	{
		private DriveValue _timestamp;

		public HistoricalAlarm(deviceParameter_t info, deviceParameter_t timestamp, AlarmResources resources )
			: base(info, resources) 
		{
			if(timestamp != null)
			{
				// Timestamp is optional; without it Timestamp returns an empty string and
				// HasTimestamp is false.
				_timestamp = new DriveValue(timestamp, new ParameterValue_Direct(timestamp, resources?.Resources), null);
			}
		}

		public bool HasTimestamp
		{
			get { return _timestamp != null; }
		}
		public string Timestamp
		{
			get 
			{
				if(_timestamp == null)
					return string.Empty;
				return _timestamp.Value.DisplayValue;
			}
		}
		/// <summary>
		/// Update alarm number, display name and description
		/// </summary>
		protected override void UpdateAlarm()
		{
			if(IsSet)
			{
				int number = int.Parse(Value.Formatter.ParseValue(Value.DisplayValue));
				// Low 16 bits hold the alarm number and high 16 bits the suffix, e.g. 0x00020083
				// gives number 0x83 and SubID "2".
				int alarmNumber = number & 0xFFFF;
				int alarmSuffix = (number >> 16) & 0xFFFF;
				// Set before the lookups below, which parse the raw value again and rely on this
				// flag to mask off the suffix.
				Resources.IsHistoryAlarm = true;
				Number = Resources.GetFormatedAlarmNumber(alarmNumber);
				SubID = alarmSuffix.ToString();
				DisplayName = Resources.LoadDriveValueName(this);
				Description = Resources.LoadDriveValueDescription(this).Item as string;
				SuggestedAction = Resources.AlarmResolutionOrDefault(this);
			}
			else
			{
				DisplayName = Description = SuggestedAction = SubID = string.Empty;
			}

			NotifyPropertyChanged("IsSet");
			// Timestamp has no change notification of its own, so it is refreshed together with
			// the alarm.
			NotifyPropertyChanged("Timestamp");
		}
		/// <summary>
		///   Add this alarm and any dependent variables to the input list.
		///   An action that will all the associated objects to be polled together
		/// </summary>
		/// <param name="monitors">The list to add this alarm to</param>
		public override void AddToMonitorList( List<DriveValue> monitors )
		{
			base.AddToMonitorList( monitors );
			if(_timestamp != null)
				monitors.Add( _timestamp );
		}

		/// <summary>
		/// Resets the alarm number.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			if(_timestamp != null)
				_timestamp.Value.DisplayValue = string.Empty;
		}


		/// <summary>
		///   Reads the alarm active state. In most cases this involves a communications read.
		/// </summary>
		/// <param name="dataLink">The data link to the drive</param>
		/// <param name="oc">The interface to receive progress notifications</param>
		public override void ReadAlarmState( IDataLink dataLink, ICommunicationsContext oc )
		{
			dataLink.ReadObjectValue( this, oc );
			if(_timestamp != null)
			{
				dataLink.ReadObjectValue( _timestamp, oc );
			}
		}
	}
}
