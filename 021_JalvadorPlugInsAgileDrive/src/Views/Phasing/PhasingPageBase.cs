/*
 * Common base for the phasing wizard pages: it types them to the Phasing function model and
 * forwards the title, description and parent dialog.
 */
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.AgileDrive.Models.Functions.Phasing;

namespace Jalvador.PlugIns.AgileDrive.Views.Phasing
{
    public abstract class PhasingPageBase : FunctionPageT<Models.Functions.Phasing.Phasing>
    {
        #region Constructor

        protected PhasingPageBase(string title, string description, SharedLibrary.WizardDialog parent)
            : base(title, description, parent, false)
        {
        }

        #endregion
    }
}
