/*
 * Warning page that opens auto-tuning. It is selected only by State_Warning and shows the warning
 * text passed to the base page.
 */
using System.Windows;
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_Warning : AutoTuningPageBase
    {
        public Page_Warning(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrWarning, Jalvador.DrivesLib.Properties.Localizable.StrWarningAutoTunePerform, parent)
        {
            InitializeComponent();
        }

        #region Overrides

        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Warning);
        }
        #endregion
    }
}
