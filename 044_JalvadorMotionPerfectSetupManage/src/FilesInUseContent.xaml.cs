using System.Windows.Controls;

namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
	/// <summary>
	/// Interaction logic for FilesInUseContent.xaml
	/// </summary>
	public partial class FilesInUseContent : UserControl
	{
		public FilesInUseContent()
		{
			InitializeComponent();
		}
	}
}
