using System.Windows;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect.ProjectCheck
{
	/// <summary>
	/// Lists the project check: each program on the project and controller sides with the action
	/// chosen for it; OK carries out the actions, Cancel stops the synchronisation.
	/// </summary>
	public partial class ProjectCheckWindow : TWindow
	{
		public ProjectCheckWindow(ProjectCheckItem projectChecks)
		{
			DataContext = projectChecks;
			InitializeComponent();
		}

		private void OnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
