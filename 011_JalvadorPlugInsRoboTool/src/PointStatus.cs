namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// State of a captured calibration point: not captured yet, accepted, unusable, or too close
	/// to another point.
	/// </summary>
	public enum PointStatus
	{
		Undefined,
		Ok,
		Invalid,
		Problem
	}
}
