/*
 * Supplies the body of the temp-folder cleanup task dialog, with each button acting on the folder
 * path and dialog window passed in. Automatic cleanup closes the dialog with a true result only
 * when TempFileManagement.AutoCleanUp succeeds; otherwise the dialog stays open. Manual deletion
 * opens the folder and closes with false, and so does cancel. The disk-cleanup button leaves the
 * dialog open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	public partial class CleanUpTempFolderAction
		: UserControl
	{
		public CleanUpTempFolderAction(TaskDialogWindow parent, string tempFolderPath)
		{
			_parent = parent;

			this.InitializeComponent();

			__btnAutoCleanUp.Click += (o, e) =>
			{
				if (TempFileManagement.AutoCleanUp(tempFolderPath, _parent))
				{
					_parent.DialogResult = true;
					_parent.Close();
				}
			};

			__btnManuallyDelete.Click += (o, e) =>
			{
				TempFileManagement.RunWindowsExplorer(tempFolderPath, _parent);
				_parent.DialogResult = false;
				_parent.Close();
			};

			__btnCancel.Click += (o, e) =>
			{
				_parent.DialogResult = false;
				_parent.Close();
			};
		}

		//-----------------------------------------------------------

		private void OnRunSystemDiskCleanupClick(object sender, RoutedEventArgs e)
		{
			TempFileManagement.RunSystemDiskCleanup(_parent);
		}

		//-----------------------------------------------------------

		private TaskDialogWindow _parent;
	}
}
