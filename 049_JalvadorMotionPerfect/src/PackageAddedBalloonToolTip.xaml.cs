using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Balloon content shown for a package just added to the project; its DataContext is the
    /// package's group.
    /// </summary>
    public partial class PackageAddedBalloonToolTip : UserControl
    {
        public PackageAddedBalloonToolTip()
        {
            InitializeComponent();
        }
    }
}
