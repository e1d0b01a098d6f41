using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for SendMailFailureAction.xaml
    /// </summary>
    public partial class SendMailFailureAction : UserControl
    {
        public enum ActionType
        {
            OpenFolder,
            DeleteReport,
            Cancel
        }

        readonly TaskDialogWindow _parentWindow;
        public ActionType Action { get; private set; }

        /// <summary>
        /// Private; RunSendMailFailure creates and shows the dialog.
        /// </summary>
        private SendMailFailureAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            Action = ActionType.Cancel;
            InitializeComponent();

            __buttonOpenFolder.Click += delegate
            {
                Action = ActionType.OpenFolder;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonDeleteReport.Click += delegate
            {
                Action = ActionType.DeleteReport;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonCancel.Click += delegate
            {
                Action = ActionType.Cancel;
                _parentWindow.DialogResult = false;
                _parentWindow.Close();
            };
        }

        /// <summary>
        /// Shows the report failure dialog modally, owned by owner or else the main window, and returns the
        /// chosen action.
        /// </summary>
        public static ActionType RunSendMailFailure(string error, Window owner = null)
        {
            Window ownerWindow = owner ?? MPSingletons.MainWindow?.Window;
            TaskDialog td = new TaskDialog();
            MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Error);
            td.Header = String.Format(Localizable.StrFailedToSendReport_0, error);

            td.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(ownerWindow).Handle;
            td.TaskDialogWindow.Owner = ownerWindow;

            // The standard task dialog buttons are hidden; the content control's own buttons close
            // the window.
            td.TaskDialogButton = TaskDialogButton.None;

            SendMailFailureAction frm = new SendMailFailureAction(td.TaskDialogWindow);
            td.Content = frm;
            td.Show();

            // A result that is not true, such as closing the window without a button, counts as
            // Cancel whatever Action holds.
            return (td.TaskDialogWindow.DialogResult != true) ? ActionType.Cancel : frm.Action;
        }

        /// <summary>
        /// Runs mailAction with a new temporary folder to build the report in. When it fails with
        /// an error that is not a cancel, the user chooses what happens to the report: open its
        /// folder, delete it, or keep it (Cancel). A cancel ends quietly. The folder is deleted
        /// unless the user chose to open or keep it.
        /// </summary>
        public static void SendMailWithFailureCheck(Action<string> mailAction, Window owner = null)
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempFolder);
            bool keepFolder = false;
            try
            {
                mailAction(tempFolder);
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                {
                    switch (RunSendMailFailure(ex.Message, owner))
                    {
                        case ActionType.OpenFolder:
                            keepFolder = true;
                            Process.Start(tempFolder);
                            break;
                        case ActionType.Cancel:
                            keepFolder = true;
                            break;
                    }
                }
            }
            finally
            {
                if (!keepFolder && Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
        }
    }
}
