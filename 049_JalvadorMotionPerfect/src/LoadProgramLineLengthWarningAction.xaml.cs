/*
 * Shows a warning that a program has long lines and returns the user's choice of auto-correcting,
 * continuing or cancelling. The static method builds a task dialog with no standard buttons,
 * parents it to the main window and hosts a new instance of this control as its content. Each of
 * the control's three buttons records an action, sets the dialog result to true and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using System.Windows.Interop;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for LoadProgramLineLengthWarningAction.xaml
	/// </summary>
	public partial class LoadProgramLineLengthWarningAction : UserControl
	{
        public enum LoadProgramAction { AutoCorrect, Continue, Cancel };
		private TaskDialogWindow _parentWindow;

        public LoadProgramAction Action { get; private set; }

        public static LoadProgramAction ShowLongLineWarning(IMainWindow mainWindow, string programName)
        {
            TaskDialog dialog = new TaskDialog();
            dialog.TaskDialogWindow.Title = LocalResources.StringTable.StrLongLinesDetected;
            dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
            dialog.TaskDialogWindow.ShowInTaskbar = false;
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Warning);
            dialog.Detail = null;
            dialog.ParentWindowHandle = new WindowInteropHelper(mainWindow.Window).Handle;
            // With no standard buttons, the control's own three buttons are the only choices
            // besides the close button.
            dialog.TaskDialogButton = TaskDialogButton.None;

            var action = new LoadProgramLineLengthWarningAction(dialog.TaskDialogWindow, programName);
            dialog.Content = action;
            dialog.Show();

            // A null result counts as false, so any close that did not come from a button setting
            // true maps to Cancel.
            if (!dialog.TaskDialogWindow.DialogResult.GetValueOrDefault())
                return LoadProgramAction.Cancel;

            return action.Action;
        }

        private LoadProgramLineLengthWarningAction(TaskDialogWindow parentWindow, string programName)
        {
            _parentWindow = parentWindow;
            // Cancel is the starting value, so Action reports Cancel unless a button replaces it.
            Action = LoadProgramAction.Cancel;

            this.InitializeComponent();

            _header.Text = string.Format(LocalResources.StringTable.StrProgramHasOneOrMoreLongLines, programName);

            _buttonAutoCorrect.Click += (a, b) =>
            {
                this.Action = LoadProgramAction.AutoCorrect;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            _buttonContinue.Click += (a, b) =>
            {
                this.Action = LoadProgramAction.Continue;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            // Cancel still sets DialogResult to true, so the caller returns Action, which here is
            // Cancel, the same outcome as a plain close.
            _buttonCancel.Click += (a, b) =>
            {
                this.Action = LoadProgramAction.Cancel;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }
    }
}
