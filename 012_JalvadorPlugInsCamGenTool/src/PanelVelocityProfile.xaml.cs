/*
 * Registers a MoveAxis binding channel for velocity profile movements and then fills the axis
 * combo box with axes up to the controller's highest axis index. It uses 63 when no controller or
 * axis data exists.
 */
using System.Windows.Controls;

namespace Jalvador.PlugIns.CamGenTool
{
  /// <summary>
  /// Interaction logic for PanelVelocityProfile.xaml
  /// </summary>
  public partial class PanelVelocityProfile : UserControlWithBindingProxy
  {

    public PanelVelocityProfile()
      : base()
    {
      this.Proxy.AddChannel(new BindingTargetProxyChannel<int>("MoveAxis", typeof(Jalvador.ProfilesLib.Models.Movement_VelocityProfile)));

      InitializeComponent();

      this.__cbMoveAxis.ItemsSource = AxisItem.GetAxisList(((Jalvador.SharedLibrary.XSD.baseController_t)Jalvador.SharedLibrary.MPSingletons.Controller?.StaticData)?.Axes?.MaxAxisIndex ?? 63);
    }

  }
}
