using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Values 0 and 1 select whether a program runs at power-up or on a process.
	/// </summary>
	public enum RunnableCFGWindow
	{
		RW_AUTORUN,								//	0: Run On powerup
		RW_RUNONPROCESS,						//	1: Run on process
		/// <summary>The IEC plug-in's names: run on a process, run at power-up.</summary>
		Run = RW_RUNONPROCESS,
		AutoRun = RW_AUTORUN
	}
}
