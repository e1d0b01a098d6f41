/*
 * Code-behind for the gain switching times view. Its only work is loading the XAML markup; any
 * other behaviour comes from the generic ManualTuningGainSwitchingEditor base, typed here to the
 * Models.Tuning times model.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Properties;
using Point = System.Windows.Point;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningGainSwitchingTimes.xaml
    /// </summary>
    public partial class ManualTuningGainSwitchingTimes : ManualTuningGainSwitchingEditor<Models.Tuning.ManualTuningGainSwitchingTimes>
    {
        public ManualTuningGainSwitchingTimes()
        {
            InitializeComponent();
        }
    }
}
