/*
 * Common base for the stator resistance calculation pages: it types each page to the
 * StatorResistanceCalculation function model and passes the title, description and parent dialog
 * on to FunctionPageT.
 */
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.StatorResistanceCalculation;

namespace Jalvador.PlugIns.AgileDrive.Views.StatorResistanceCalculation
{
    public abstract class StatorResistanceCalculationPageBase : FunctionPageT<Models.Functions.StatorResistanceCalculation.StatorResistanceCalculation>
    {
        #region Constructor

        protected StatorResistanceCalculationPageBase(string title, string description, SharedLibrary.WizardDialog parent)
            : base(title, description, parent, false)
        {
        }

        #endregion
    }
}
