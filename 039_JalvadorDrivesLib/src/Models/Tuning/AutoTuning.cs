
/*
 * Tuning model that only passes its module to TuningCore.
 */
namespace Jalvador.DrivesLib.Models.Tuning
{
    public class AutoTuning : TuningCore
    {
        public AutoTuning(Module module)
            : base(module)
        { }
    }
}
