namespace UpdaterApp
{
	/// <summary>
	/// Exit codes of Update.exe; Main returns them as its int result.
	/// </summary>
	enum Result : int
	{
		OK = 0,
		RebootNeeded,
		InstallError,
		UnsupportedPlatform,
		CannotCopyTheInstaller
	}
}
