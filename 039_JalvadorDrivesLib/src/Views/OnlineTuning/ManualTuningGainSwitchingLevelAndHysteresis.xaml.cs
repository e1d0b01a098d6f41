/*
 * Code-behind for the level-and-hysteresis gain-switching view, which inherits the popup-editor
 * command handling tied to the model type of the same name.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models.Tuning;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningGainSwitchingLevelAndHysteresis.xaml
    /// </summary>
    public partial class ManualTuningGainSwitchingLevelAndHysteresis: ManualTuningGainSwitchingEditor<Models.Tuning.ManualTuningGainSwitchingLevelAndHysteresis>
    {
        public ManualTuningGainSwitchingLevelAndHysteresis()
        {
            // This builds the XAML-defined content.
            InitializeComponent();
        }
    }
}
