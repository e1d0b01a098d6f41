namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System.Windows;
	using System.Windows.Controls;
	using Pelrorix.Windows.Controls;

	/// <summary>
	/// Interaction logic for ContentMergeToolNotSelected.xaml
	/// </summary>
	public partial class ContentMergeToolNotSelected : UserControl
	{
		private readonly TaskDialogWindow _parentWindow;
		private readonly MainWindow _mainWindow;

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentMergeToolNotSelected" /> class.
		/// </summary>
		/// <param name="parentWindow">The parent window.</param>
		/// <param name="mainWindow">The main window.</param>
		public ContentMergeToolNotSelected(TaskDialogWindow parentWindow, MainWindow mainWindow)
		{
			_mainWindow = mainWindow;
			_parentWindow = parentWindow;
			this.InitializeComponent();
		}

		/// <summary>
		/// Closes the task dialog with a positive result first, then shows the project settings
		/// page so a merge tool can be chosen.
		/// </summary>
		private void SelectMergeTool_Click(object sender, RoutedEventArgs e)
		{
			_parentWindow.DialogResult = true;
			_parentWindow.Close();
			MainWindow.Instance.DisplaySettingsPage<PageSettings_Project>();
		}
	}
}
