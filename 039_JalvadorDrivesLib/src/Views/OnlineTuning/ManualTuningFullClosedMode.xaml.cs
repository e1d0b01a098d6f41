/*
 * Builds the full-closed manual tuning view and shows or hides its blocks according to the blocks
 * the drive supports.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningFullClosedMode.xaml
    /// </summary>
    public partial class ManualTuningFullClosedMode : UserControl
    {
        public ManualTuningFullClosedMode(IEnumerable<string> supportedBlocks)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates __container and its children.
            ManualTuningBlocks.RefreshUIElement(__container, supportedBlocks);
        }
    }
}
