using System;

namespace Jalvador.SharedLibrary.Functionalities
{
	/// <summary>
	/// ReadOnly is a flag, so it can be combined with functionalities added later.
	/// </summary>
	[Flags]
	public enum KnownFunctionalities
	{
		[EnumLocalization(typeof(Properties.Localizable), "None")]
		None = 0x00,

		[EnumLocalization(typeof(Properties.Localizable), "ReadOnly")]
		ReadOnly = 0x01,

		[EnumLocalization(typeof(Properties.Localizable), "DeviceCommunicationEM")]
		DeviceCommunicationEM = 0x02,

		[EnumLocalization(typeof(Properties.Localizable), "FileExplorer")]
		FileExplorer = 0x04,

		// this build's own value: the 3D visualization tool's functionality flag
		[EnumLocalization(typeof(Properties.Localizable), "Tools")]
		Tools = 0x08,

		// this build's own value: the oscilloscope tool's functionality flag
		[EnumLocalization(typeof(Properties.Localizable), "OscilloscopeTool")]
		OscilloscopeTool = 0x10,

		// this build's own value: the EtherCAT drives' online tuning tool's functionality flag
		[EnumLocalization(typeof(Properties.Localizable), "RestrictedAccess")]
		RestrictedAccess = 0x20,

		// this build's own values (011's robot tools)
		MachineToolProject = 0x100,

		JogRobot = 0x200,

		// this build's own values: 049's tools' own functionality switches, each distinct from
		// ReadOnly: ControllerTools (the analogue I/O tool's read-only switch), Tools_IntelligentDrives
		// (the intelligent drives tool's), Modify (a remote device's), Bound (the processes tool's)
		ControllerTools = 0x400,

		Tools_IntelligentDrives = 0x800,

		Modify = 0x1000,

		Bound = 0x2000
	}
}
