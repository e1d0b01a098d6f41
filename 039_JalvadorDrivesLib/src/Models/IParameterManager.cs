using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Models.Parameters.Import;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Represents DriveComponent observer
	/// obj/group model. For this purpose
	/// for this purpose the interface is a truly 
	/// descision but once is in place it clearly
	/// describes API between parets of library.
	/// The API can be changed if needed.
	/// </summary>
	internal interface IParameterManager
	{
		/// <summary>
		/// Tells whether the module has a parameter with the given name.
		/// </summary>
		bool HasParameter(string pnName, Module module);
	}
}
