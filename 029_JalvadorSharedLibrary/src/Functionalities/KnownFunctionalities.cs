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

		// this build's own values (011's robot tools)
		MachineToolProject = 0x100,

		JogRobot = 0x200
	}
}
