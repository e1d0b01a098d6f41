/*
 * Asks the user how to reconnect to a controller and returns the connection settings they pick, or
 * null if they pick none. PromptForConnectionPort builds a task dialog with a Cancel button and
 * hosts this control as its content. Each of the three buttons records an ActionType and sets the
 * dialog's result to true. Once Show returns, the method maps that choice to a result: the
 * controller's current settings, the recent settings for the given type, or settings entered in a
 * WindowConnectToController dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
    {
    /// <summary>
    /// Interaction logic for ConnectToPortAction.xaml
    /// </summary>
    public partial class ConnectToPortAction : UserControl
        {
        enum ActionType
            {
            ConnectWithRecent, ChooseSettings, ConnectWithCurrent
            }

        ActionType Action { get; set; }

        /// <summary>
        /// Explanation about the connection port
        /// </summary>
        public string BodyText { get; private set; }

        /// <summary>
        /// Some information about current connection settings
        /// </summary>
        public string Current { get; private set; }

        /// <summary>
        /// Information about recent connection settings
        /// </summary>
        public string Recent { get; private set; }

        /// <summary>
        /// User can choose from recent settings
        /// </summary>
        public bool AllowRecent { get; private set; }

        private ConnectToPortAction(TaskDialogWindow parentWindow, Controller controller, ConnectionType recentType)
            {
            // Get recent settings
            ConnectionSettings recentsSettings = ConnectionProperties.FindRecentSettings(recentType);
            // With no recent settings for this type, AllowRecent is false and Recent stays null.
            AllowRecent = (recentsSettings != null);

            BodyText = string.Format(StringTable.StrCurrentConnectionSettingsAre, controller.ConnectionSettings.Description);
            Current = string.Format(StringTable.StrConnectOn_, controller.ConnectionSettings.Description);
            if (AllowRecent)
                {
                Recent = string.Format(StringTable.StrConnectOn_, recentsSettings.Description);
                }

            // The class raises no property-change events, so every bound property is set before
            // the XAML bindings are created here.
            DataContext = this;

            InitializeComponent();
            // Action is set before DialogResult because the caller reads Action only after the
            // dialog reports true.
            __btnRecent.Click += delegate
                {
                Action = ActionType.ConnectWithRecent;
                parentWindow.DialogResult = true;
                };

            __btnChoose.Click += delegate
                {
                Action = ActionType.ChooseSettings;
                parentWindow.DialogResult = true;
                };

            __btnCurrent.Click += delegate
                {
                Action = ActionType.ConnectWithCurrent;
                parentWindow.DialogResult = true;
                };
            }

        /// <summary>
        /// Provide the selected connection setting for reconnection
        /// </summary>
        public static ConnectionSettings PromptForConnectionPort(FrameworkElement sender, Controller controller, ConnectionType recentType)
            {
            TaskDialog taskDialog = new TaskDialog();
            MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Information);
            taskDialog.Header = StringTable.StrConnectToController;
            taskDialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;
            taskDialog.TaskDialogButton = TaskDialogButton.Cancel;

            taskDialog.TaskDialogWindow.Owner = MainWindow.Instance;

            // Setup the dialog window content
            ConnectToPortAction action = new ConnectToPortAction(taskDialog.TaskDialogWindow, controller, recentType);
            taskDialog.Content = action;

            // Open the dialog
            taskDialog.Show();
            // A null result (closed with no button chosen) counts as false, and so does Cancel;
            // both give null.
            if (!(taskDialog.TaskDialogWindow.DialogResult ?? false))
                {
                return null;
                }

            switch (action.Action)
                {
                case ActionType.ConnectWithCurrent:
                    return controller.ConnectionSettings;

                case ActionType.ConnectWithRecent:
                    // The recent settings are looked up again here rather than kept from the
                    // constructor.
                    return ConnectionProperties.FindRecentSettings(recentType);

                case ActionType.ChooseSettings:
                    WindowConnectToController connectionDialog = new WindowConnectToController(controller.ConnectionSettings,true);
                    // A null or false result from the settings dialog means nothing was chosen, so
                    // null is returned.
                    if (!(controller.MainWindow.ShowChildDialog(sender, connectionDialog, true) ?? false))
                        {
                        return null;
                        }

                    return connectionDialog.Settings;
                default:
                    return null;
                }
            }
        }
    }
