namespace Jalvador.DrivesLib.Models.Tuning
{
	/// <summary>
	/// Response type values for one-parameter autotuning, kept as strings because drive values are
	/// exchanged as text.
	/// </summary>
	public static class AutoTuningResponseTypeConstants
	{
		///<summary>
		/// ["0","Standard"],	
		///</summary>
		public const string Standard = "0";
		///<summary>
		/// ["1","Stable"]
		///</summary>
		public const string Stable = "1";
	}
}
