/*
 * Common base for the load inertia wizard pages: it types each page to the LoadInertia function
 * model and forwards the title, description and parent dialog.
 */
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;

namespace Jalvador.PlugIns.AgileDrive.Views.LoadInertia
{
    public abstract class LoadInertiaPageBase : FunctionPageT<Models.Functions.LoadInertia.LoadInertia>
    {
        #region Constructor

        protected LoadInertiaPageBase(string title, string description, SharedLibrary.WizardDialog parent)
            : base(title, description, parent, false)
        {
        }

        #endregion
    }
}
