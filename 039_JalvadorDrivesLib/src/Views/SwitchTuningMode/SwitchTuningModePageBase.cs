/*
 * Common base for the tuning mode switch wizard pages, fixing the generic page base to the
 * v.SwitchTuningMode model.
 */
using Jalvador.SharedLibrary;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    public abstract class SwitchTuningModePageBase : FunctionPageT<v.SwitchTuningMode>
    {
        /// <summary>
        /// isProgressPage defaults to false; among these pages only Page_Done passes true.
        /// </summary>
        protected SwitchTuningModePageBase(string title, string description, WizardDialog parent, bool isProgressPage = false) 
            : base(title, description, parent, isProgressPage)
        {
        }
    }
}
