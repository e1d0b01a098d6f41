using System;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
	/// <summary>
	/// Refactoring: Stage1 - TuningContext was created for enabling tuning blocks. The tuning
	/// status and changes of the status must be handled by the module itself.
	/// </summary>
	public interface ITuningContext : IDisposable
	{
		/// <summary>
		/// Names match the ManualTuninigSupportedBlocks constants.
		/// </summary>
		IEnumerable<string> SupportedTuningBlocks { get; }
		/// <summary>
		/// Loads the saved manual tuning state into the given object.
		/// </summary>
		void LoadManualTuninigState(ManualTuning manualTuning);
		/// <summary>
		/// Saves the manual tuning settings.
		/// </summary>
		void SaveManualTuninigState(ManualTuning.ManualTuneSetting settings);
		/// <summary>
		/// Response types offered to the user.
		/// </summary>
		IEnumerable<TuningDataItem> ResponseTypes { get; }

		/// <summary>
		/// Loads the saved one-parameter tuning state.
		/// </summary>
		void LoadOneParameterTuningState(OneParameterAutoTuning oneParameterAutoTuning);

		/// <summary>
		/// Saves the one-parameter tuning settings.
		/// </summary>
		void SaveOneParameterTuningState(OneParameterAutoTuning.AutoTuneSetting setting);
	}
}
