using System.Windows.Controls;

namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
	/// <summary>
	/// Interaction logic for ResetSettingsContent.xaml
	/// </summary>
	public partial class ResetSettingsContent : UserControl
	{
		public ResetSettingsContent()
		{
			InitializeComponent();
		}
	}
}
