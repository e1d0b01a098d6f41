/*
 * Display texts for the manual tuning blocks, kept as string constants so that callers list and
 * compare blocks by this exact text.
 */
namespace Jalvador.DrivesLib.Models.Tuning
{
	public static class ManualTuninigSupportedBlocks
	{
		public const string PositionControl = "Position Control";

		public const string SpeedFeedForward = "Speed Feed Forward";

		public const string SpeedFeedForwardFollow = "Speed Feed Forward Follow";

		public const string ModelTrackingControl = "Model Tracking Control";

		/// <summary>
		/// From this entry on, words after the first are lower case, unlike the title-case entries
		/// above. Default string equality is case-sensitive, so any text compared with these must
		/// match exactly.
		/// </summary>
		public const string SpeedControl = "Speed control";

		public const string TorqueFeedForward = "Torque feed forward";

		public const string TorqueFeedForwardFollow = "Torque feed forward Follow";

		public const string SpeedFilter = "Speed filter";

		public const string TorqueFilter = "Torque filter";

		/// <summary>
		/// The field is spelled TorgueLimit, but its text reads "Torque limit".
		/// </summary>
		public const string TorgueLimit = "Torque limit";

		public const string NotchFilter = "Notch filter";

		public const string AntiResonanceFilter = "Anti-resonance filter";

		public const string MixedDeviationCalculationAndAlarm = "Mixed Deviation Calculation & Alarm";

		public const string GainSwitchingTimes = "Gain Switching Times";

		public const string GainSwitchingLevelAndHysteresis = "Gain Switching Level & Hysteresis";

		public const string GainSwitchingActualSpeedThreshold = "Gain Switching Actual Speed Threshold";
	}
}
