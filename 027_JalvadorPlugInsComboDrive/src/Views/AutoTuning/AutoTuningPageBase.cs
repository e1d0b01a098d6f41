/*
 * Base class for the auto-tuning wizard pages. It ties each page to the AutoTuning function model
 * and always passes false as the last base-constructor argument.
 */
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public abstract class AutoTuningPageBase : FunctionPageT<Models.Functions.AutoTuning.AutoTuning>
    {
        protected AutoTuningPageBase(string title, string description, WizardDialog parent)
        : base(title, description, parent, false)
        {
        }



    }
}
