/*
 * Shows a task dialog that lists encryption tasks as command buttons and runs the one the user
 * picks. ShowDialog reopens the dialog after each task until the user closes it without a
 * selection, or until a chosen task runs and reports CanStartActions. A button click stores the
 * clicked task in SelectedTask and sets the window's DialogResult to true. The loop reads both
 * after Show returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class ProjectEncryptorMain : UserControl, IHelp
    {
        /// <summary>
        /// Holds the window whose DialogResult marks that a task button was clicked.
        /// </summary>
        TaskDialogWindow _parent;
        private IEncryptionTask SelectedTask { get; set; }


        public static void ShowDialog(IEnumerable<IEncryptionTask> tasks, IEncryptionContext context, RoutedEventHandler loaded, bool runningStandalone)
        {
            // Each pass builds a new dialog. Tasks that return false from Run, or that leave
            // CanStartActions false, bring the user back to the task list.
            while (true)
            {
                TaskDialog taskDialog = null;
                try
                {
                    WindowInteropHelper windowHelper = new WindowInteropHelper(context.MainWindow.Window);
                    taskDialog = new TaskDialog();
                    // The caller's Loaded handler is attached to each new window and removed in
                    // the finally block, so it is not left on a window that has been closed.
                    if (loaded != null)
                        taskDialog.TaskDialogWindow.Loaded += loaded;

                    taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                    taskDialog.Header = LocalResources.StringTable.StrManageEncryptionTasks;
                    MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Information);
                    taskDialog.Detail = null;
                    taskDialog.ParentWindowHandle = windowHelper.Handle;
                    taskDialog.TaskDialogWindow.Owner = context.MainWindow.Window;
                    taskDialog.TaskDialogButton = TaskDialogButton.Close;
                    taskDialog.DefaultResult = TaskDialogResult.Close;
                    ProjectEncryptorMain pem = new ProjectEncryptorMain(taskDialog.TaskDialogWindow, tasks);
                    pem.DataContext = context;
                    taskDialog.Content = pem;

                    if (runningStandalone)
                    {
                        taskDialog.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // In standalone mode the dialog acts as the application's main window: it
                        // is centred on screen, has its own icon and title, and appears in the
                        // taskbar.
                        taskDialog.TaskDialogWindow.Icon = ImageHelper.LoadCurrentImageFromResources((ComponentResourceKey)Themes.IconSet.ProjectEncryptor);
                        taskDialog.TaskDialogWindow.Title = LocalResources.StringTable.TitleProjectEncryptor;
                        taskDialog.TaskDialogWindow.ShowInTaskbar = true;
                    }

                    taskDialog.Show();

                    // A missing or false DialogResult means the dialog was closed without clicking
                    // a task button, which ends the loop.
                    if (!taskDialog.TaskDialogWindow.DialogResult.GetValueOrDefault())
                        break; // No selection

                    IEncryptionTask task = pem.SelectedTask;
                    // A click on an element whose DataContext is not a task still sets
                    // DialogResult, but task is null here, so the dialog opens again.
                    if (task != null && task.Run(context) && task.CanStartActions)
                        break; // Selection made, task executed and task completed successfully
                }
                finally
                {
                    if (taskDialog != null && loaded != null)
                        taskDialog.TaskDialogWindow.Loaded -= loaded;
                }
            }
        }

        private ProjectEncryptorMain(TaskDialogWindow parent, IEnumerable<IEncryptionTask> tasks)
        {
            _parent = parent;
            this.InitializeComponent();
            __tasks.ItemsSource = tasks;
        }

        public ProjectEncryptorMain()
        {
            InitializeComponent();
        }

        #region Event Handlers
        private void OnTaskDialogCommandButtonClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                // The task comes from the clicked button's data item, which the ItemsSource set in
                // the constructor provides.
                this.SelectedTask = fe.DataContext as IEncryptionTask;
                _parent.DialogResult = true;
            }
        }

        private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e)
        {
            IEncryptionContext context = this.DataContext as IEncryptionContext;
            if (context != null)
                HelpRegistry.Instance.LaunchHelp(HelpKeyword);
        }
        #endregion

        // IHelp
        #region IHelp

        public string HelpKeyword
        {
            get { return "MotionPerfect/Project_Encryption"; }
        }
        #endregion
    }
}
