/*
 * Code-behind for two gateway configuration views, Modbus TCP and Modbus RTU, each of which only
 * loads its XAML and reads its DataContext as its own configuration type.
 */
using System.Windows.Controls;
using Jalvador.RemoteDeviceLib.ViewModels;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
  public partial class ConfigureGateway_ModbusTCP : UserControl
  {
    private ModbusTCPGatewayConfiguration Context { get => DataContext as ModbusTCPGatewayConfiguration; }

    public ConfigureGateway_ModbusTCP()
    {
      InitializeComponent();
    }
  }
  public partial class ConfigureGateway_ModbusRTU : UserControl
  {
    private ModbusRTUGatewayConfiguration Context { get => DataContext as ModbusRTUGatewayConfiguration; }

    public ConfigureGateway_ModbusRTU()
    {
      InitializeComponent();
    }
  }
}
