using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Flags describing additional transfer behavior option, as specified
	/// by the user
	/// </summary>
	[Flags]
	public enum TransferToControllerFlags
	{
		/// <summary>
		/// None is zero, so combine the other flags with bitwise OR.
		/// </summary>
		None = 0x00000000,
    UpdateRemoteStates = 0x00000001,
		SyncBack = 0x00000002,
		CRCCheck = 0x00000004,
		SuppressHalt = 0x00000008,
		// this build's own values (011's robot programs)
		/// <summary>The programs the transferred one depends on are looked for and sent too.</summary>
		RunDependencyScan = 0x00000100,
		/// <summary>The transfer shows no dialogs of its own; errors go to the context.</summary>
		SubListenDialogMask = 0x00000200
	}
}
