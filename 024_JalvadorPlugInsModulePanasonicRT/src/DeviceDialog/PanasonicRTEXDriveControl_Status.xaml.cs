/*
 * Shows drive status in a WPF panel bound to the MyTool instance given at construction.
 * UpdateStatus passes straight through to that tool and always returns true.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog;

using CommunicationsLibrary;
using static PanasonicRTEXDriveControl.MyTool;
using static PanasonicRTEXDriveControl;
using System.Windows.Controls;
using System.Windows;

/// <summary>
/// Interaction logic for PanasonicRTEXDriveControl_Status.xaml
/// </summary>
public partial class PanasonicRTEXDriveControl_Status : UserControl
{
	private MyTool _tool;

	public PanasonicRTEXDriveControl_Status(MyTool tool)
	{
		DataContext = _tool = tool;
		InitializeComponent();
	}

	public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate)
	{
		_tool.UpdateStatus(context, fullUpdate);

		return true;
	}

	/// <summary>
	/// Intentionally empty; unlike the axis panel, there is no value list here to refresh.
	/// </summary>
	public void UpdateValuesVisibility()
	{
	}
}
