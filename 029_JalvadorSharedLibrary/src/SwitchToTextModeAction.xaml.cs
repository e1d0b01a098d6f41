using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for SwitchToTextModeAction.xaml
    /// </summary>
    public partial class SwitchToTextModeAction : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Bound two-way from the check box in the XAML; ShowDialog reads it after the dialog
        /// closes.
        /// </summary>
        bool _dontShowThisWarningAgain = false;

        /// <summary>
        /// Gets or sets a value indicating whether [dont show this warning again].
        /// </summary>
        public bool DontShowThisWarningAgain
        {
            get { return _dontShowThisWarningAgain; }
            set
            {
                // Raises PropertyChanged only on a real change, so the binding is not notified
                // again for the same value.
                if (value != _dontShowThisWarningAgain)
                {
                    _dontShowThisWarningAgain = value;
                    NotifyPropertyChanged("DontShowThisWarningAgain");
                }
            }
        }
        readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchToTextModeAction"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        private SwitchToTextModeAction(TaskDialogWindow parentWindow)
        {
            // DataContext is set to itself before InitializeComponent, so the check box binding
            // resolves against this instance.
            this.DataContext = this;

            InitializeComponent();

            _parentWindow = parentWindow;
            // Continue sets DialogResult to true before closing, which makes ShowDialog return
            // true.
            this.__buttonContinue.Click += (a, b) =>
            {
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>True if the metion editor should continue with Text only mode</returns>
        public static bool ShowDialog()
        {
            //If the user disabled this warning through the settings, skip!
            if (!Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowWarningWhenSwitchToTextMode)
                return true;

            #region Dialog Setup

            // Dialog setup: modal question dialog owned by the main window and hidden from the
            // taskbar.
            TaskDialog taskDialog = new TaskDialog();
            taskDialog.TaskDialogWindow.Title = Properties.Localizable.StrSwitchToTextMode;
            taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
            taskDialog.TaskDialogWindow.ShowInTaskbar = false;
            taskDialog.Header = Properties.Localizable.StrSwitchToTextMode;
            MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Question);
            taskDialog.TaskDialogWindow.Owner = taskDialog.ParentWindow = MPSingletons.MainWindow.Window;
            taskDialog.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.YesNo;

            SwitchToTextModeAction saveImportantDocumentWarning = new SwitchToTextModeAction(taskDialog.TaskDialogWindow);
            taskDialog.Content = saveImportantDocumentWarning;
            #endregion

            // Blocks until the dialog closes; the check box state and DialogResult are read only
            // afterwards.
            taskDialog.Show();

            //Save the earned settings
            if (saveImportantDocumentWarning.DontShowThisWarningAgain)
            {
                // The check box state is saved however the dialog was closed, even when the user
                // declined.
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.ShowWarningWhenSwitchToTextMode = false;
                Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Save();
                // Pushes the changed settings to the other application domains so they see the
                // disabled warning too.
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.SharedLibrary.Properties.SharedLibSettings>();
            }

            // Closing the dialog without a result gives a null DialogResult, which counts as
            // false.
            return taskDialog.TaskDialogWindow.DialogResult.GetValueOrDefault();
        }

        /// <summary>
        /// Handles the Checked event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Shows a one-off hint under the check box; StaysOpen false lets it close on the next
            // click elsewhere.
            UIElement cb = sender as UIElement;
            if (cb != null)
            {
                ToolTip tt = new ToolTip();
                tt.Content = Properties.Localizable.StrYouCanReenableThisOptionFromSettingsPageLater;
                tt.PlacementTarget = cb;
                tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                tt.IsOpen = true;
                tt.StaysOpen = false;
            }
        }
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
