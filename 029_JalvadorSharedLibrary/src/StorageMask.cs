using System;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Where an item may be stored. The value all equals internalStorage combined with
	/// sdcardStorage.
	/// </summary>
	[Flags]
	public enum StorageMask
	{
		None = 0x00,
		internalStorage = 0x01,
		sdcardStorage = 0x02,
		all = 0x3,
		/// <summary>Other names the project side uses for the storages above.</summary>
		Ram = internalStorage,
		RamStorage = internalStorage,
		Disc = sdcardStorage,
		FlashStorage = sdcardStorage
	}
}
