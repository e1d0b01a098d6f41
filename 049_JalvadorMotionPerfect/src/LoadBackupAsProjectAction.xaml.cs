using Jalvador.SharedLibrary;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for LoadBackupAsProjectAction.xaml
	/// </summary>
	public partial class LoadBackupAsProjectAction
	{
        private readonly TaskDialogWindow _parentWindow;
		public bool Revert { get; private set; }

        /// <summary>
        /// Private: instances are created only by PromptLoadBackup.
        /// </summary>
        private LoadBackupAsProjectAction(TaskDialogWindow parent)
        {
			_parentWindow = parent;
			InitializeComponent();

			__btnRevert.Click += (a, b) =>
			{
				Revert = true;
				_parentWindow.DialogResult = true;
				_parentWindow.Close();
			};

			__btnSaveAsNew.Click += (a, b) =>
			{
				Revert = false;
				_parentWindow.DialogResult = true;
				_parentWindow.Close();
			};
		}

        /// <summary>
        /// Returns true to revert, false to save as a new project, and null when the dialog ends
        /// any other way.
        /// </summary>
        public static bool? PromptLoadBackup(IMainWindow mw)
        {
			var dialog = new TaskDialog()
			{
				TaskDialogButton = TaskDialogButton.Cancel,
			};
			
			dialog.TaskDialogWindow.Title = StringTable.TitleLoadBackupProject;

			dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
			dialog.TaskDialogWindow.ShowInTaskbar = false;

			dialog.Header = StringTable.TitleLoadBackupProject;

			MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Warning);

			// Both ParentWindow and Owner are set to the main window in one chained assignment.
			dialog.ParentWindow
				= dialog.TaskDialogWindow.Owner
				= mw.Window;

			var content = new LoadBackupAsProjectAction(dialog.TaskDialogWindow);
			dialog.Content = content;

			dialog.Show();
			// Revert is read only when DialogResult is true, which both content buttons set after
			// storing their choice.
			if (dialog.TaskDialogWindow.DialogResult == true)
				return content.Revert;
			else
				return null;
		}
    }
}
