namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Called once for each I/O line in use; returns true to get the next one, false to stop.
	/// A negative io means the line is not assigned.
	/// </summary>
	public delegate bool EnumIoHandlerDelegate(int io, bool isInput, int axisIndex, int mcAxis, int robotIndex, IOUsage context);
}
