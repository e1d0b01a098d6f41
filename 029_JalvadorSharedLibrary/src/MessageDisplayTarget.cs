using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Used to specify where to display a message
	/// </summary>
	/// <remarks>If you need to change the name of the enums, you must also change
	/// the configuration scripts as they specify a target in some scripts.</remarks>
	[Flags]
	public enum MessageDisplayTarget
	{
		/// <summary>
		/// Only display in the form of a dialog
		/// </summary>
		Dialog = 0x01,
		/// <summary>
		/// Only display in status bar
		/// </summary>
		StatusBar = 0x02,
		/// <summary>
		/// Display in status bar and/or as dialog
		/// based on Desktop settings.
		/// </summary>
		All = Dialog | StatusBar
	}
}
