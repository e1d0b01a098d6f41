using System.Runtime.Serialization;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Supports formated value read and write operations.
	/// </summary>
	public interface IValue : System.ComponentModel.INotifyPropertyChanged, IDriveParamValueInfo
	{
		/// <summary>
		///  The data type is defined and used for mapping raw data to high level format in object instances.
		/// </summary>
		paramDataType_t DataType { get; }

		/// <summary>
		/// Raw value read form the device by data width.
		/// </summary>
		string RawValue { get; set;}

		/// <summary>
		/// Parses and formats the raw device value taking into account data type.
		/// </summary>
		string DisplayValue { get; set; }

		/// <summary>
		/// Determinates the drive value state e.g. fetching, synchronized, modified.
		/// </summary>
		bool IsValid { get;  }

		/// <summary>
		/// Represents the parameter state. The state affects the other properties of the object.
		/// </summary>
		ValueState State { get; set; }

		/// <summary>
		/// The physical units used for displaying the value. This property can be used by a UI control.
		/// </summary>
		string Units { get; }

		/// <summary>
		/// Converts between RawValue and DisplayValue.
		/// </summary>
		IParameterValueFormatter Formatter { get; }
		
	}
}
