namespace UpdaterApp
{
	/// <summary>
	/// Predefined root keys of the registry, as the handles RegOpenKeyEx and RegFlushKey take.
	/// </summary>
	enum HKEY : uint
	{
		CURRENT_USER = 0x80000001,
		LOCAL_MACHINE = 0x80000002
	}
}
