using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
    {
    /// <summary>
    /// Interaction logic for ConnectionFailedAction.xaml
    /// </summary>
    public partial class ConnectionFailedAction : UserControl
        {
        public enum ActionType
            {
            Cancel, Retry, EditSettings
            }

        ActionType Action { get; set; }

        /// <summary>
        /// Explanation about the error and how to act on it
        /// </summary>
        public string BodyText { get; private set; }

        /// <summary>
        /// Some information about current connection settings
        /// </summary>
        public string Current { get; private set; }

        /// <summary>
        /// Only PromptForConnectionFailure builds this control, and it passes the window whose
        /// DialogResult the buttons set. BodyText and Current raise no change notification, so they
        /// are filled before InitializeComponent creates the bindings.
        /// </summary>
        private ConnectionFailedAction(TaskDialogWindow parentWindow, string errorMessage, string currentSettings)
            {
            BodyText = string.Format(StringTable.StrErrMsgChooseHowToProceed, errorMessage);
            Current = string.Format(StringTable.StrRetryConnectionAttempt, currentSettings);
            // Cancel is the starting value, so a window closed without any button still reads as
            // Cancel.
            Action = ActionType.Cancel;
            DataContext = this;

            InitializeComponent();
            __btnRetry.Click += delegate
                {
                Action = ActionType.Retry;
                // Retry and Edit set DialogResult to true so the caller goes on to read Action.
                parentWindow.DialogResult = true;
                };

            __btnEdit.Click += delegate
                {
                Action = ActionType.EditSettings;
                parentWindow.DialogResult = true;
                };

            __btnCancel.Click += delegate
                {
                Action = ActionType.Cancel;
                // False makes the caller return Cancel without reading Action.
                parentWindow.DialogResult = false;
                };
            }

        /// <summary>
        /// Privides a prompt for a connection failure outcome
        /// </summary>
        /// <param name="title">Title of the task dialog</param>
        /// <param name="errorMessage">Error message</param>
        /// <param name="connectionSettings">Strring containing info about current connection atttemp that failed</param>
        /// <returns></returns>
        public static ActionType PromptForConnectionFailure(string title, string errorMessage, string connectionSettings)
            {
            TaskDialog taskDialog = new TaskDialog();
            MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Warning);
            taskDialog.Header = title;
            taskDialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;
            taskDialog.TaskDialogButton = TaskDialogButton.None;
            taskDialog.TaskDialogWindow.Owner = MainWindow.Instance;

            // Setup the dialog window content
            ConnectionFailedAction action = new ConnectionFailedAction(taskDialog.TaskDialogWindow, errorMessage, connectionSettings);
            taskDialog.Content = action;

            // Open the dialog
            taskDialog.Show();
            // A null DialogResult counts as false, so any close that no button reported gives
            // Cancel.
            if (!(taskDialog.TaskDialogWindow.DialogResult ?? false))
                {
                return ActionType.Cancel;
                }

            return action.Action;
            }
        } // class ConnectionFailedAction
    }
