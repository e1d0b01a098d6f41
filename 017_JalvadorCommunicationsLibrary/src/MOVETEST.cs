namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// The controller's test move: the axis moves the first distance, dwells, moves the second distance, dwells,
	/// and repeats until it is stopped. The command's layout is this build's own: MOVETEST(1, the first move's
	/// distance, acceleration time, speed and dwell, the second move's the same) AXIS(axis) starts it and
	/// MOVETEST(0) AXIS(axis) stops it.
	/// </summary>
	public class MOVETEST : Command
	{
		#region " Controller Commands "
		/// <summary>
		/// Starts the test move; distances and speeds are in the axis' units, acceleration times and dwells in
		/// milliseconds.
		/// </summary>
		public static bool ExecuteStart(CommandQueue commandQueue, int axis, double distance0, double accelTime0, double speed0, double dwell0,
			double distance1, double accelTime1, double speed1, double dwell1, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("MOVETEST(1,{0},{1},{2},{3},{4},{5},{6},{7}) AXIS({8})",
				ToStringForController(distance0), ToStringForController(accelTime0), ToStringForController(speed0), ToStringForController(dwell0),
				ToStringForController(distance1), ToStringForController(accelTime1), ToStringForController(speed1), ToStringForController(dwell1),
				axis), context);
		}

		/// <summary>
		/// Stops the axis' test move.
		/// </summary>
		public static bool ExecuteStop(CommandQueue commandQueue, int axis, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("MOVETEST(0) AXIS({0})", axis), context);
		}
		#endregion " Controller Commands "
	}
}
