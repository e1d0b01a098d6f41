/*
 * Asks the user how a new configuration should be applied and returns the choice as a Choice
 * value. ShowRestartDialog builds a TaskDialog with no standard buttons and hosts a private
 * instance of this control as its content. The control binds its texts to its own properties. Each
 * button's handler records UserChoice and sets DialogResult on the dialog window. After Show
 * returns, any result other than true is reported as Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// Interaction logic for ApplyConfigurationAction.xaml
    /// </summary>
    public partial class ApplyConfigurationAction : UserControl
    {
        #region declarations/enums

        /// <summary>
        /// Values are numbered from -1: ApplyAndRestartController is -1, ApplyAndRestart is 0,
        /// Apply is 1 and Cancel is 2.
        /// </summary>
        public enum Choice
        {
            ApplyAndRestartController = -1,
            ApplyAndRestart,
            Apply,
            Cancel,
        }

        #endregion

        #region properties

        public string BodyText { get; private set; }

        /// <summary>
        /// Only assigned when a controller restart is needed, and stays null otherwise, when its
        /// button is collapsed.
        /// </summary>
        public string TextApplyAndRestartController { get; private set; }

        public string TextApplyAndRestartNetwork { get; private set; }

        public string TextApplyOnly { get; private set; }

        /// <summary>
        /// Starts as Cancel and is overwritten by whichever button handler runs.
        /// </summary>
        public Choice UserChoice { get; private set; }

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Initialises a new instance of the <see cref="ApplyConfigurationAction"/> class.
        /// </summary>
        private ApplyConfigurationAction(TaskDialog parent, bool needsControllerRestart)
        {
            // set up the defaults
            this.UserChoice = Choice.Cancel;

            // set up the displayed text
            if (needsControllerRestart == true)
            {
                // The controller-restart branch uses its own set of texts, including the extra
                // controller option.
                this.TextApplyAndRestartController = Localizable.StrSaveMcConfigConfiguration_ResetTheController_;
                this.TextApplyAndRestartNetwork = Localizable.StrApplyAndSaveMcConfigConfiguration_RestartTheEtherCATNetwork_;
                this.TextApplyOnly = Localizable.StrApplyAndSaveMcConfigConfigurationWithoutRestarting___;
                this.BodyText = Localizable.StrAResetOfTheControllerWillBeRequiredMcConfig___;
            }
            else
            {
                this.TextApplyAndRestartNetwork = Localizable.StrApplyConfiguration_RestartTheEtherCATNetwork_;
                this.TextApplyOnly = Localizable.StrApplyConfigurationWithoutRestarting___;
                this.BodyText = Localizable.StrARestartOfTheEtherCATNetworkIsRequired___;
            }

            // set up the views data context
            this.DataContext = this;
            // DataContext and all texts are assigned before the XAML is loaded, so the bindings
            // already see the final values.
            this.InitializeComponent();
            if (needsControllerRestart == true)
            {
                // The named button fields exist only after InitializeComponent, so visibility and
                // handlers must be set after it.
                this.__btnApplyRestartController.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.__btnApplyRestartController.Visibility = System.Windows.Visibility.Collapsed;
            }

            // set up the button handlers
            this.__btnApply.Click += (o, e) =>
            {
                this.UserChoice = Choice.Apply;
                // A positive result tells ShowRestartDialog to return UserChoice instead of
                // Cancel.
                parent.TaskDialogWindow.DialogResult = true;
            };
            this.__btnApplyRestartController.Click += (o, e) =>
            {
                this.UserChoice = Choice.ApplyAndRestartController;
                parent.TaskDialogWindow.DialogResult = true;
            };
            this.__btnApplyRestartNetwork.Click += (o, e) =>
            {
                this.UserChoice = Choice.ApplyAndRestart;
                parent.TaskDialogWindow.DialogResult = true;
            };
            this.__btnCancel.Click += (o, e) =>
            {
                this.UserChoice = Choice.Cancel;
                // False makes ShowRestartDialog return Cancel.
                parent.TaskDialogWindow.DialogResult = false;
            };
        }

        #endregion

        #region methods

        /// <summary>
        /// mw provides both the native parent handle and the WPF owner of the dialog window.
        /// </summary>
        public static Choice ShowRestartDialog(Window mw, bool needsControllerRestart)
        {
            TaskDialog dlg = new TaskDialog();
            Jalvador.SharedLibrary.MPMessageBox.SetOutlook(dlg);
            dlg.Header = (needsControllerRestart == true) ?
                Localizable.StrApplyAndSaveMcConfigConfiguration :
                Localizable.StrApplyConfiguration;
            dlg.ParentWindowHandle = new WindowInteropHelper(mw).Handle;
            // With no built-in buttons, the only results come from the content's own button
            // handlers.
            dlg.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.None;
            dlg.TaskDialogWindow.Owner = mw;

            ApplyConfigurationAction restart = new ApplyConfigurationAction(dlg, needsControllerRestart);
            dlg.Content = restart;
            dlg.Show();
            // This covers both false and null, for example when the window is closed without
            // pressing a button.
            if (dlg.TaskDialogWindow.DialogResult != true)
            {
                return Choice.Cancel;
            }
            return restart.UserChoice;
        }

        #endregion
    }
}
