namespace UpdaterApp
{
	/// <summary>
	/// Access rights asked for when a registry key is opened.
	/// </summary>
	enum RegAccess : uint
	{
		KEY_ALL_ACCESS = 0xF003F
	}
}
