/*
 * Abstract base for the firmware upgrade wizard pages that fixes the page context type to the
 * FirmwareUpgrade function, so each page's Context is typed. The constructor passes everything on
 * to FunctionPageT.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Base page class for all other FirmwareUpgrade pages.
    /// </summary>
    public abstract class FirmwareUpgradePageBase : FunctionPageT<Models.Functions.FirmwareUpgrade.FirmwareUpgrade>
    {
        /// <summary>
        /// isProgressPage is set to true only by the load and reconnect pages.
        /// </summary>
        protected FirmwareUpgradePageBase(string title, string description, WizardDialog parent, bool isProgressPage = false)
            : base(title, description, parent, isProgressPage)
        {

        }
    }
}
