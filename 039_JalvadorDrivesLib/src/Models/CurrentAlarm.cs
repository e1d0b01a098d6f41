using Jalvador.SharedLibrary.XSD;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    ///    Current alarm is the class for all the fault alarms. It makes use of the alarm resources to supply the fault name,
    ///    description etc.
    /// </summary>
	public class CurrentAlarm : Alarm
	{
		/// <summary>
		/// Optional second value holding the sub identifier; null when the drive defines none.
		/// </summary>
		private DriveValue _subAlarm;
		private ModuleState _moduleState;

		public CurrentAlarm(deviceParameter_t info, deviceParameter_t subInfo, ModuleState moduleState, AlarmResources resources )
			: base(info, resources) 
		{
			_moduleState = moduleState;
			if (subInfo != null)
			{
				_subAlarm = new DriveValue(subInfo, new ParameterValue_Direct(subInfo, resources?.Resources), null);
				_subAlarm.Value.PropertyChanged += OnSubAlarmChanged;
			}
		}

		private void OnSubAlarmChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// The sub identifier is only shown while the main alarm is set, and any parse
				// failure blanks it instead of throwing out of the change handler.
				if(IsSet)
				{
					SubID = _subAlarm.Value.Formatter.ParseValue(_subAlarm.Value.DisplayValue);
				}
				else
				{
					SubID = string.Empty;
				}
			}
			catch (System.Exception)
			{
				SubID = string.Empty;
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

				// Must be cleared before lookups, because the shared resources may still be in
				// history mode and would mask the number.
				Resources.IsHistoryAlarm = false;
				Number = Resources.GetFormatedAlarmNumber(number);
				DisplayName = Resources.LoadDriveValueName(this);
				Description = Resources.LoadDriveValueDescription(this).Item as string;
				SuggestedAction = Resources.AlarmResolutionOrDefault(this);
				// Adds the any-alarm flag to the existing module state without clearing other
				// flags; nothing here removes it when the alarm clears.
				_moduleState?.UpdateAlarmStatus(_moduleState.AlarmState | (ushort)AlarmStateFlags.AnyAlarm);
			}
			else
			{
				// Number and SubID are left as they were when the alarm clears.
				DisplayName = Description = SuggestedAction = string.Empty;
			}

			NotifyPropertyChanged("IsSet");
		}
		/// <summary>
		///   Add this alarm and any dependent variables to the input list.
		///   An action that will all the associated objects to be polled together
		/// </summary>
		/// <param name="monitors">The list to add this alarm to</param>
		public override void AddToMonitorList( List<DriveValue> monitors )
		{
			base.AddToMonitorList( monitors );
			if(_subAlarm != null)
			{
				monitors.Add( _subAlarm );
			}
		}
		/// <summary>
		/// Resets the alarm number.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Sub value is cleared too so a stale sub identifier is not shown with the next alarm.
			if(_subAlarm != null)
				_subAlarm.Value.DisplayValue = string.Empty;
		}

		/// <summary>
		///   Reads the alarm active state. In most cases this involves a communications read.
		/// </summary>
		/// <param name="dataLink">The data link to the drive</param>
		/// <param name="oc">The interface to receive progress notifications</param>
		public override void ReadAlarmState( IDataLink dataLink, ICommunicationsContext oc )
		{
			dataLink.ReadObjectValue( this, oc );
			if(_subAlarm != null)
			{
				// Read after the main value so the sub identifier matches the alarm just read.
				dataLink.ReadObjectValue( _subAlarm, oc );
			}
		}
	}
}
