using System.Windows.Controls;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
  /// <summary>
  /// The view of a PC EtherCAT gateway's configuration (its DataContext, a
  /// PCEcatGatewayConfiguration): the network adapter the gateway uses.
  /// </summary>
  public partial class ConfigureGateway_PCEcat : UserControl
  {
    public ConfigureGateway_PCEcat()
    {
      InitializeComponent();
    }
  }
}
