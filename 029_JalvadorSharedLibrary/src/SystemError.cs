using System;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	#region Enums
	/// <summary>
	/// Bit mask of controller system errors. Several bits may be set at once.
	/// </summary>
	[Flags]
	public enum SystemError : uint
	{
		/// <summary>
		/// All bits set marks an error word that has not been read or could not be read. Test for
		/// it before testing single bits, because every flag test passes on this value.
		/// </summary>
		Invalid	          = 0xffffffff,
		None              = 0x00000000,
		//	These can be reported irrespective of whether CPU Board is installed or not
		Ram               = 0x00000001,
		Battery           = 0x00000002,
		Invalid_Module    = 0x00000004,
		VR_TABLE_corrupt  = 0x00000008,
		SysUndefined1     = 0x00000010,
		SysUndefined2     = 0x00000020,
		SysUndefined3     = 0x00000040,
		SysUndefined4     = 0x00000080,
		//	These are module failures. Only one will be displayed at once....
		Unit	            = 0x00000100,
		Station           = 0x00000200,
		IO_Configuration  = 0x00000400,
		RemoteAxesConfigurationError = 0x00000800,
		ConfigUndefined1  = 0x00001000,
		ConfigUndefined2  = 0x00002000,
		ConfigUndefined3  = 0x00004000,
		ConfigUndefined4  = 0x00008000,
		//	Module part of the error reporting.
		Unit_Mask         = 0x00FF0000,
		Unit_Lost         = 0x00010000,
		Unit_Terminator_Lost = 0x00020000,
		Unit_Station_Lost    = 0x00040000,
		Invalid_Unit	  = 0x00080000,
		Unit_Station      = 0x00100000,
		MS_Bus            = 0x00200000,
		UnitUndefined2    = 0x00400000,
		UnitUndefined3    = 0x00800000,
		// this build's own values: EtherCAT I/O and node errors of a unit, the unit bits after MS_Bus
		ECATIOError       = 0x00400000,
		ECATNodeError     = 0x00800000,
		Undefined1        = 0x01000000,
		Undefined2        = 0x02000000,
		Undefined4        = 0x04000000,
		Undefined8        = 0x08000000,
		Undefined9        = 0x10000000,
		Undefined10       = 0x20000000,
		Undefined11       = 0x40000000,
		Undefined12       = 0x80000000,
	}
	#endregion enums



}
