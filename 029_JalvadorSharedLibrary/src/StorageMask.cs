using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Where an item may be stored. The value all equals internalStorage combined with
	/// sdcardStorage and Flash.
	/// </summary>
	[Flags]
	public enum StorageMask
	{
		None = 0x00,
		internalStorage = 0x01,
		sdcardStorage = 0x02,
		/// <summary>The controller's user flash (ProgramStorage_t.USER_FLASH).</summary>
		Flash = 0x04,	// this build's own value
		all = 0x7,
		/// <summary>Other names the project side uses for the storages above.</summary>
		Ram = internalStorage,
		RamStorage = internalStorage,
		Disc = sdcardStorage,
		SDCard = sdcardStorage,
		FlashStorage = Flash
	}
}
