namespace Jalvador.HMIClient
{
	/// <summary>
	/// The platform an HMI client runs on, as reported to the controller and in the version file
	/// (the same numbers the TECP 'IN' message sends: 1 Windows CE, 2 desktop Windows).
	/// </summary>
	public enum HmiPlatform
	{
		PocketPC = 1,
		Windows = 2,
	}
}
