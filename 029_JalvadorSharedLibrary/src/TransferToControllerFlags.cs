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
		/// <summary>
		/// Options the callers name; their bits are this build's own values.
		/// </summary>
		CancelIfOffline = 0x00000010,				// this build's own value
		Compile = 0x00000020,						// this build's own value
		Forced = 0x00000040,						// this build's own value
		IgnoreRecentTransfer = 0x00000080,			// this build's own value
		IgnoreSnapshot = 0x00000100,				// this build's own value
		ThrowExceptionIfTransferFails = 0x00000200,	// this build's own value
		TransferEmbedded = 0x00000400,				// this build's own value
		User = 0x00000800,							// this build's own value
		WarningsAsErrors = 0x00001000,				// this build's own value
		CheckForBuild = 0x00002000,					// this build's own value
		// this build's own values (011's robot programs)
		/// <summary>The programs the transferred one depends on are looked for and sent too.</summary>
		RunDependencyScan = 0x00004000,
		/// <summary>The transfer shows no dialogs of its own; errors go to the context.</summary>
		SubListenDialogMask = 0x00008000,
		// this build's own values: options the EtherCAT items pass and nothing else in the tree gives
		Download = 0x00010000,
		DoNotAskForOverWrite = 0x00020000,
		ExposeModuleEnvironment = 0x00040000,
		IgnoreCommunicationsErrors = 0x00080000,
		OfferSaveImmediately = 0x00100000,
		TransferWithoutStoreToFile = 0x00200000,
		UseTempFolder = 0x00400000
	}
}
