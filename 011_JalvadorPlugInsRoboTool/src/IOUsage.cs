namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// What a robot I/O line is used for: an axis jog input or one of the kinematic group's
	/// inputs and outputs.
	/// </summary>
	public enum IOUsage
	{
		FwdJog,
		RevJog,
		Kgio_KMI,
		Kgio_KAI,
		Kgio_ESI,
		Kgio_DMI,
		Kgio_REI,
		Kgio_SAI,
		Kgio_DEI,
		Kgio_MEI,
		Kgio_MPO,
		Kgio_REO,
		Kgio_ERO,
		// the line is used by nothing
		None
	}
}
