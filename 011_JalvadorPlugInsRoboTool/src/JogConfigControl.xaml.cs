using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// The jog inputs (FWD_JOG, REV_JOG and their INVERT_IN) of each axis of the robot that is
	/// its DataContext.
	/// </summary>
	public partial class JogConfigControl : UserControl
	{
		public JogConfigControl()
		{
			InitializeComponent();
		}
	}
}
