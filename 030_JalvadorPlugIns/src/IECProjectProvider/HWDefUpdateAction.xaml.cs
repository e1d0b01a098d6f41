/*
 * Shows three choices for an HWDef update inside a TaskDialog and stores the clicked one in
 * UserChoice. The owning dialog's window gets a DialogResult of true for either install choice and
 * false for Cancel, so callers can read both values once the dialog returns.
 */
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Interaction logic for HWDefUpdateAction.xaml
    /// </summary>
    public partial class HWDefUpdateAction : UserControl
    {
        public enum Action
        {
            DownloadAndInstallNow,
            DownloadAndInstallLater,
            Cancel
        }

        Pelrorix.Windows.Controls.TaskDialog _parent;

        /// <summary>
        /// UserChoice keeps the enum default, DownloadAndInstallNow, until a button is clicked.
        /// </summary>
        public Action UserChoice { get; private set; }

        public HWDefUpdateAction(TaskDialog parent)
        {
            _parent = parent;

            InitializeComponent();
            this.__buttonDownloadAndInstallNow.Click += (o, e) => 
            {
                UserChoice = Action.DownloadAndInstallNow;
                _parent.TaskDialogWindow.DialogResult = true;
            };
            this.__buttonDownloadAndInstallLater.Click += (o, e) => 
            {
                UserChoice = Action.DownloadAndInstallLater;
                _parent.TaskDialogWindow.DialogResult = true;
            };
            this.__buttonCancel.Click += (o, e) => 
            {
                UserChoice = Action.Cancel;
                _parent.TaskDialogWindow.DialogResult = false;
            };
        }
    }
}
