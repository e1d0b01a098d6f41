/*
 * Wizard page for the motion trajectory calculation step, with the close button relabelled as
 * abort and matching only the trajectory-calculation function state.
 */
using System.Windows.Controls;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning;

public partial class Page_CalculateTrajectory : AutoTuningPageBase
{
    public Page_CalculateTrajectory(WizardDialog parent) : base(Localizable.StrMotionTrajectory, Localizable.StrCalculatingMotionTrajectory, parent)
    {
        InitializeComponent();
        // While this page is shown, the close button reads as abort.
        CloseButtonText = Localizable.btnTextAbort;
    }

    /// <summary>
    /// True only for the trajectory-calculation state; this page does not match any other state.
    /// </summary>
    protected override bool RecognizeState(IFunctionState state) =>
        state is Models.Functions.AutoTuning.State_CalculateTrajectory;
}
