/*
 * Position-control panel that, after InitializeComponent has created __container, passes it and
 * the supported block keys to ManualTuningBlocks.RefreshUIElement.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public partial class ManualTuningPositionCtrlMode : UserControl
    {
        public ManualTuningPositionCtrlMode(IEnumerable<string> supportedBlocks)
        {
            InitializeComponent();
            ManualTuningBlocks.RefreshUIElement(__container, supportedBlocks);
        }
    }
}
