namespace Jalvador.DrivesLib.Models.Tuning
{
	/// <summary>
	/// Tuning Mode: 
		///["UnknownMode", "The tuning mode is unknown"], 
		///["1", "Tuingless-Mode"], 
		///["2", "One-Parameter-Autotuning Mode-1"], 
		///["3", "One-Parameter-Autotuning Mode-2"], 
		///["4", "Manual Turning Mode-1"], 
		///["5", "Manual Turning Mode-2"]
		/// </summary>
	public static class TuningModeConstants
	{
		/// <summary>
		/// Not a number, so it never equals a mode read from the drive; it marks a mode that is not
		/// known yet.
		/// </summary>
		public const string UnknownMode = "UnknownMode";
		/// <summary>
		/// The modes 1 to 5 match the tuning mode switch values of register 0x721.
		/// </summary>
		public const string TuningLessMode = "1";
		/// <summary>
		/// One-parameter autotuning mode 1.
		/// </summary>
		public const string OneParameterAutoTuninig_Mode1 = "2";
		/// <summary>
		/// One-parameter autotuning mode 2.
		/// </summary>
		public const string OneParameterAutoTuninig_Mode2 = "3";
		/// <summary>
		/// Manual tuning mode 1.
		/// </summary>
		public const string ManualTuning_Mode1 = "4"; 
		/// <summary>
		/// Manual tuning mode 2.
		/// </summary>
		public const string ManualTuning_Mode2 = "5";
	};
}
