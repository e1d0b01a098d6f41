using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Exposes a drive value with displayable name that can be read only
	/// by the host system (DriveComponent). 
	/// 
	/// <see cref="IParameterValue"/>, <see cref="IValue" />
	/// </summary>
	public interface IInfoField : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Identifier of the info field.
		/// </summary>
		uint Id { get; }

		/// <summary>
		/// Reads the value from the drive through the given context and returns it as text.
		/// </summary>
		string ReadValue(ICommunicationsContext context);
		/// <summary>
		/// Displayable value
		/// </summary>
		string Value { get; }

		/// <summary>
		/// Displayable name of the <see cref="Value"/>
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Maps the raw value to <see cref="Value"/> and provides a way to format the user input before it
		/// is sent to the drive.
		/// </summary>
		IParameterValueFormatter Formatter { get; }

		/// <summary>
		/// Indicates if the parameter needs more information for the parameter group it
		/// belongs to. Used to inject information to data grid (e.g. to show drive name in monitoring group) 
		/// </summary>
		/// <param name="list">Use <see cref="Drive.AddMonitorableDriveValue"/> to add values to the list</param>
		void AddToMonitorList(IList<DriveValue> list);

		/// <summary>
		/// Indicates if the value must be hide if not given access level
		/// </summary>
		int AdvancedMask { get; }
	}
}
