using System.Windows;

namespace Jalvador.PlugIns.RoboTool
{
/// <summary>
/// Interaction logic for Panel_RobotScara4N.xaml
/// </summary>
internal partial class Panel_RobotScara4N : RobotDefPage
{
	public Panel_RobotScara4N()
	{
		// InitializeComponent also applies the TextBox style that wires the shared focus, mouse
		// and validation handlers.
		InitializeComponent();
	}
}
}
