namespace Jalvador.CommunicationsLibrary
{
	public class MOVE : Command
	{
		#region " Controller Commands "
		/// <summary>
		/// Sends MOVE(distance) AXIS(axis): a move of the axis by the distance, in the axis' units, at its
		/// SPEED, ACCEL and DECEL.
		/// </summary>
		public static bool Execute(CommandQueue commandQueue, int axis, double distance, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("MOVE({0}) AXIS({1})", ToStringForController(distance), axis), context);
		}
		#endregion " Controller Commands "
	}
}
