using Jalvador.SharedLibrary;


namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Provides an instance of motion module for the module instance
    /// 
    /// This implementation is used by MP (SoftPLC) and MMV (Motion Solo) to synchronize module and motion part
    /// </summary>
    public interface IAxisProvider
	{ 
		/// <summary>
		/// Returns the intelligent axis linked to the given module.
		/// </summary>
		IIntelligentAxis GetAxisFor(Module module);
	}
}
