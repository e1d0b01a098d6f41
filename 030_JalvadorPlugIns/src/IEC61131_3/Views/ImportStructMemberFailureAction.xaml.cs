/*
 * Asks the user what to do when a struct member cannot be created while a type is imported: skip
 * the member, skip the whole type, or cancel. ShowDialog wraps a private instance of this control
 * in a TaskDialog owned by the main window and blocks on Show. The control's buttons store
 * SelectedAction and close the owning window with a DialogResult. ShowDialog then trusts
 * SelectedAction only when that result is true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public partial class ImportStructMemberFailureAction
    {
        public enum Action
        {
            SkipMember,
            SkipType,
            Cancel
        };

        /// <summary>
        /// This is the TaskDialog window whose DialogResult and Close the button handlers drive.
        /// </summary>
        private readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// Show the <see cref="ImportStructMemberFailureAction"/>
        /// </summary>
        /// <returns>The action selected by the user.</returns>
        public static Action ShowDialog(string typeName, string memberName, string errorMessage)
        {
            var dialog = new TaskDialog
            {
                TaskDialogWindow = {Title = Properties.Localizable.StrErrImportType, IsCloseButtonEnabled = true, ShowInTaskbar = false},
                Header =
                    string.Format(Properties.Localizable.StrFailedToCreateMember_0_InType_1, memberName, typeName)
            };

            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Business);

            dialog.TaskDialogWindow.Owner = dialog.ParentWindow = MPSingletons.MainWindow.Window;
            dialog.TaskDialogButton = TaskDialogButton.Close;

            var content = new ImportStructMemberFailureAction(dialog.TaskDialogWindow, errorMessage);
            dialog.Content = content;

            dialog.Show();

            // Closing the window any other way than the two skip buttons, such as the Close button
            // or the title bar, leaves DialogResult not true, so the caller gets Cancel.
            return dialog.TaskDialogWindow.DialogResult == true ? content.SelectedAction : Action.Cancel;
        }

        public Action SelectedAction { get; private set; }
        public string Details { get; private set; }

        private ImportStructMemberFailureAction(TaskDialogWindow parentWindow, string details)
        {
            Details = details;

            // Setting DataContext to this control makes Details and SelectedAction reachable from
            // bindings in the markup.
            DataContext = this;

            InitializeComponent();

            _parentWindow = parentWindow;

            __buttonSkipMember.Click += (a, b) =>
            {
                SelectedAction = Action.SkipMember;
                // A true result tells ShowDialog to return the stored SelectedAction.
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonSkipType.Click += (a, b) =>
            {
                SelectedAction = Action.SkipType;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonCancel.Click += (a, b) =>
            {
                SelectedAction = Action.Cancel;
                // A false result makes ShowDialog return Cancel no matter what SelectedAction
                // holds.
                _parentWindow.DialogResult = false;
                _parentWindow.Close();
            };
        }
    }
}
