using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Tuning
{
	/// <summary>
	/// ["0","Forced FirstGain"],	
	///["1","Extranl Switch"],	
	///["2","TorqueRef"],	
	///["3","Deviation_Counter"],	
	///["4","GivenAcceleration"],	
	///["5","SpeedSetting"],	
	///["6","CmdPosAndSpeedDiff"],	
	///["7","Actual Speed"],	
	///["99","Forced SecondGain"],  
	///["10","Gain Switch When Positioning Completed (Second Gain)"]	
	/// </summary>
	public static class GainSwitchModesConstants
	{
		/// <summary>
		/// The summary above lists other numbers than these constants (for example 99); the
		/// constants are what the code uses.
		/// </summary>
		public const string FixedToTheFirstSetOfGains = "0";
		/// <summary>
		/// External switch.
		/// </summary>
		public const string ExternalSwitch = "1";
		/// <summary>
		/// Torque reference.
		/// </summary>
		public const string TorqueReference = "2";
		/// <summary>
		/// Deviation counter value.
		/// </summary>
		public const string DeviationCounterValue = "3";
		/// <summary>
		/// Given acceleration.
		/// </summary>
		public const string GivenAcceleration = "4";
		/// <summary>
		/// Speed setting.
		/// </summary>
		public const string SpeedSetting = "5";
		/// <summary>
		/// Position command input.
		/// </summary>
		public const string PositionCommandInput = "6";	
		/// <summary>
		/// Actual speed.
		/// </summary>
		public const string ActualSpeed = "7";
		/// <summary>
		/// Position command and actual speed.
		/// </summary>
		public const string PositionCommandAndActualSpeed = "8";
		/// <summary>
		/// Fixed to the second set of gains.
		/// </summary>
		public const string FixedToTheSecondSetOfGains = "9";
		/// <summary>
		/// Gain switch when positioning has completed.
		/// </summary>
		public const string PositioningCompleted = "10";
	}
}
