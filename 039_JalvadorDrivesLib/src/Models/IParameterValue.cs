using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.DrivesLib.Models.Parameters.Export;
namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// A drive parameter that also offers defaults and ranges, and can be cloned to make editable
	/// copies.
	/// </summary>
	public interface IParameterValue : IValue, IDriveParamValue,  System.ICloneable 
	{
		/// <summary>
		/// Default value in display form.
		/// </summary>
		string DisplayDefaultValue { get; }

		/// <summary>
		/// Default value in raw device form.
		/// </summary>
		string RawDefaultValue { get;}

		/// <summary>
		/// Value ranges displayed to the user; probably constructed from Min and Max value
		/// </summary>
		string DisplayValueRange { get; }
	}
}
