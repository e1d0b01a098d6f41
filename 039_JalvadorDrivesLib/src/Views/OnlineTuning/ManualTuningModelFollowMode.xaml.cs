/*
 * Code-behind for the model follow mode view: once the XAML has loaded, the supported block names
 * set up the __container element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningModelFollowMode.xaml
    /// </summary>
    public partial class ManualTuningModelFollowMode : UserControl
    {
        public ManualTuningModelFollowMode(IEnumerable<string> supportedBlocks)
        {
            InitializeComponent();
            // This must follow InitializeComponent, because __container is created by loading the
            // XAML.
            ManualTuningBlocks.RefreshUIElement(__container, supportedBlocks);
        }
    }
}
