using Jalvador.SharedLibrary.XSD;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	///   Base class for current alarms and historical alarm.
	///   The alarm is a process data object that provide the information of actual number, numbers of the alarm cause, description
	/// </summary>
	public abstract class Alarm : DriveValue
	{
		private string _number;
		private string _description;
		private string _suggestedAction;
		private string _subID;
		private AlarmResources _resources;

		/// <summary>
		/// Update alarm number, display name and description
		/// </summary>
		protected abstract void UpdateAlarm();
		/// <summary>
		/// The resources may be null for the value formatter, but UpdateAlarm dereferences
		/// Resources, so an alarm that becomes set needs non-null resources.
		/// </summary>
		public Alarm(deviceParameter_t info, AlarmResources resources)
			: base(info, new ParameterValue_Direct(info, resources?.Resources), null) 
		{
			// Alarm text is rebuilt only when the drive value's DisplayValue changes, so
			// subclasses must not depend on other property notifications to refresh.
			Value.PropertyChanged += OnAlarmValuePropertyChanged;
			_resources = resources;
		}

		/// <summary>
		/// AlarmResources
		/// </summary>
		public AlarmResources Resources
		{
			get { return _resources; }
		}

		/// <summary>
		/// OnAlarmValuePropertyChanged
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">PropertyChangedEventArgs</param>
		private void OnAlarmValuePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "DisplayValue")
			{
				UpdateAlarm();
			}
		}

		/// <summary>
		///   Reads the alarm active state. In most cases this involves a communications read.
		/// </summary>
		/// <param name="dataLink">The data link to the drive</param>
		/// <param name="oc">The interface to receive progress notifications</param>
		public virtual void ReadAlarmState( IDataLink dataLink, ICommunicationsContext oc )
		{
			// Base behaviour reads only this value; subclasses with extra values override to read
			// them together.
			dataLink.ReadObjectValue( this, oc );
		}
		
		/// <summary>
		///   Add this alarm and any dependent variables to the input list.
		///   An action that will all the associated objects to be polled together
		/// </summary>
		/// <param name="monitors">The list to add this alarm to</param>
		public virtual void AddToMonitorList( List<DriveValue> monitors )
		{
			// Subclasses add their companion values after this one so they are polled in the same
			// cycle.
			monitors.Add( this );
		}

		/// <summary>
		///   Determines if the alram is currently active
		/// </summary>
		public virtual bool IsSet
		{
			get
			{
				int itemp = 0;
				// Empty, non-numeric or zero display values all count as not set, so a cleared or
				// unread alarm is never reported active.
				return (!string.IsNullOrEmpty( Value.DisplayValue ) 
					&& int.TryParse( Value.DisplayValue, out itemp ) 
					&& (itemp != 0));
			}
		}

		/// <summary>
		/// Resets the alarm number.
		/// </summary>
		public virtual void Reset()
		{
			// Clearing the display value raises DisplayValue change, which runs UpdateAlarm and
			// blanks the name, description and action.
			Value.DisplayValue = string.Empty;
		}

		/// <summary>
		/// Alarm number string
		/// </summary>
		/// <example>Current alarm - A.83,01, History alarm - A.83</example>
		public string Number
		{
			get { return _number; }
			protected set
			{
				// Setters raise a change only when the text differs, so repeated polls with the
				// same alarm do not flood bindings.
				if(_number != value)
				{
					_number = value;
					NotifyPropertyChanged( "Number" );
				}
			}
		}

		/// <summary>
		/// Alarm sub identifier string
		/// </summary>
		public string SubID
		{
			get { return _subID; }
			protected set
			{
				if(_subID != value)
				{
					_subID = value;
					NotifyPropertyChanged( "SubID" );
				}
			}
		}

		/// <summary>
		/// Alarm message display
		/// </summary>
		public string Description
		{
			get { return _description; }
			protected set
			{
				if(_description != value)
				{
					_description = value;
					NotifyPropertyChanged( "Description" );
				}
			}
		}

		/// <summary>
		/// Suggested action to troubleshoot the fault
		/// </summary>
		public string SuggestedAction
		{
			get { return _suggestedAction; }
			protected set
			{
				if(_suggestedAction != value)
				{
					_suggestedAction = value;
					NotifyPropertyChanged( "SuggestedAction" );
				}
			}
		}
	}
}
