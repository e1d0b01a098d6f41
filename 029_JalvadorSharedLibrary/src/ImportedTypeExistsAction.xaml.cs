using Pelrorix.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// User control to be shown in a task dialog when a type already exists in the project.
    /// </summary>
    public partial class ImportedTypeExistsAction : UserControl
    {
        #region Public auxillary enums 
        /// <summary>
        /// Enum to store the action after the user interacted with the dialog.
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Overwrite the existing type with the specified one.
            /// </summary>
            Overwrite,

            /// <summary>
            /// Skip the specified type (do not overwrite the project one).
            /// </summary>
            Skip,

            /// <summary>
            /// Specify a new name to import the type with.
            /// </summary>
            Rename,

            /// <summary>
            /// Cancel the import process.
            /// </summary>
            Cancel
        }

        #endregion

        #region Fields

        private readonly TaskDialogWindow _parentWindow;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected action by the user.
        /// </summary>
        public Action SelectedAction { get; private set; }

        #endregion
        #region Public methods

        /// <summary>
        /// Shows the dialog to the user.
        /// </summary>
        /// <param name="typeName">Name of the specified type.</param>
        /// <returns>The action to process.</returns>
        public static Action ShowDialog(string typeName)
        {
            // Modal only through Show and the owner set below; the selected action is read once
            // Show returns.
            TaskDialog dlg = new TaskDialog()
            {
                TaskDialogWindow =
                {
                    Title = Jalvador.SharedLibrary.Properties.Localizable.StrResolveName,
                    IsCloseButtonEnabled = true,
                    ShowInTaskbar = false
                },
                Header = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrGlobalItemWithName_0_Exists, typeName)
            };

            // show a question mark to indicate we want input from the user
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Question);

            // set owner AFTER setting the title!
            dlg.TaskDialogWindow.Owner = dlg.ParentWindow = MPSingletons.MainWindow.Window;

            // The task dialog's own button row is kept to Cancel; the choices come from the
            // buttons of this control.
            dlg.TaskDialogButton = TaskDialogButton.Cancel;
            ImportedTypeExistsAction ctrl = new ImportedTypeExistsAction(dlg.TaskDialogWindow)
            {
            };
            dlg.Content = ctrl;
            dlg.Show();

            // Only the Rename, Overwrite and Skip buttons set DialogResult to true; closing the
            // window or Cancel falls through to Cancel.
            if (dlg.TaskDialogWindow.DialogResult == true)
            {
                return ctrl.SelectedAction;
            }
            return Action.Cancel;
        }

        #endregion

        #region C'tor

        private ImportedTypeExistsAction(TaskDialogWindow parentWindow)
        {
            // The control is its own binding source for the XAML.
            this.DataContext = this;

            InitializeComponent();

            _parentWindow = parentWindow;
            this.__buttonRename.Click += (a, b) =>
                {
                    SelectedAction = Action.Rename;
                    // Setting DialogResult on a window shown modally closes it, so the Close call
                    // that follows has nothing left to do.
                    _parentWindow.DialogResult = true;
                    _parentWindow.Close();
                };
            this.__buttonOverwrite.Click += (a, b) =>
                {
                    SelectedAction = Action.Overwrite;
                    _parentWindow.DialogResult = true;
                    _parentWindow.Close();
                };
            this.__buttonSkip.Click += (a, b) =>
                {
                    SelectedAction = Action.Skip;
                    _parentWindow.DialogResult = true;
                    _parentWindow.Close();
                };
            this.__buttonCancel.Click += (a, b) =>
                {
                    SelectedAction = Action.Cancel;
                    _parentWindow.DialogResult = false;
                    _parentWindow.Close();
                };
        }

        #endregion
    }
}
