/*
 * Sub-index numbers for the jog and P-jog test-move entries. Some values repeat:
 * JogAxisStatusMonitor and JogMoveCommand are both 0x0000, and PJogAxisStatusMonitor and
 * JoggingSpeed are both 0x0001. A number therefore names an entry only together with the object it
 * is used on, and a switch cannot list both members of a pair as case labels.
 */
namespace Jalvador.DrivesLib.Models.EtherCAT
{
	/// <summary>
	/// F9.0... F10.5
	/// <remarks>
	/// see global field...
	/// </remarks>
	/// </summary>
	public static class TestMoveParameters
	{
		public const ushort JogAxisStatusMonitor = 0x0000;
		public const ushort PJogAxisStatusMonitor = 0x0001;
		public const ushort JogMoveCommand = 0x0000;
		public const ushort JoggingSpeed = 0x0001;
		public const ushort AccelerationTime = 0x0002;
		public const ushort DecelerationTime = 0x0003;
		public const ushort PJogMoveCommand = 0x000A;

		/// <summary>
		/// Two move profiles in a row, each with distance, maximum speed, accel/decel time and
		/// dwell: sub-indices 0x0B–0x0E, then 0x0F–0x12.
		/// </summary>
		public const ushort FirstMove_MoveDistance = 0x000B;
		public const ushort FirstMove_MaxSpeed = 0x000C;
		public const ushort FirstMove_AccelDeccelTime = 0x000D;
		public const ushort FirstMove_DwellTime = 0x000E;
		public const ushort SecondMove_MoveDistance = 0x000F;
		public const ushort SecondMove_MaxSpeed = 0x0010;
		public const ushort SecondMove_AccelDeccelTime = 0x0011;
		public const ushort SecondMove_DwellTime = 0x0012;
		public const ushort Deprecated_JogFollowingError = 0x0013;
		public const ushort Deprecated_PJogFollowingError = 0x0014;
		/// <summary>
		/// The current following-error entries sit at 0x15/0x16, after the Deprecated_ pair at
		/// 0x13/0x14.
		/// </summary>
		public const ushort JogFollowingError = 0x0015;
		public const ushort PJogFollowingError = 0x0016;
		public const ushort RemoteLocalFlag = 0x0465; // Mapped in coreloader_plc when absolute encoder part is present in the drive
	}

}
