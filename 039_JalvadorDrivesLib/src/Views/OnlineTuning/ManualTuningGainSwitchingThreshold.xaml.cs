/*
 * Code-behind for the threshold gain-switching view, which inherits the popup-editor command
 * binding and handling from the generic base, tied to the threshold model type.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Views.TuningGraphics;
using Jalvador.SharedLibrary.Extensions;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningGainSwitchingThreshold.xaml
    /// </summary>
    public partial class ManualTuningGainSwitchingThreshold: ManualTuningGainSwitchingEditor<Models.Tuning.ManualTuningGainSwitchingThreshold>
    {
        public ManualTuningGainSwitchingThreshold()
        {
            // This builds the XAML-defined content and its child elements.
            InitializeComponent();
        }
    }
}
