/*
 * Lets the user choose, inside a TaskDialog, how a hardware definition update is handled: each
 * button click stores its Action in UserChoice and then closes the dialog window by setting
 * DialogResult.
 */
using System;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for HWDefUpdateAction.xaml
    /// </summary>
    public partial class HWDefUpdateAction : UserControl
    {
        private TaskDialog _parent;
        public enum Action
        {
            DownloadAndInstallNow,
            DownloadAndInstallLater,
            DoNotSuggestUpdate,
            Cancel
        }

        /// <summary>
        /// Stays at the enum default, DownloadAndInstallNow, if the window closes without any of
        /// the four buttons being clicked.
        /// </summary>
        public Action UserChoice { get; private set; }

        public HWDefUpdateAction(TaskDialog parent)
        {
            _parent = parent;
            InitializeComponent();

            __buttonDownloadAndInstallNow.Click += (o, e) =>
            {
                UserChoice = Action.DownloadAndInstallNow;
                _parent.TaskDialogWindow.DialogResult = true;
            };

            __buttonDownloadAndInstallLater.Click += (o, e) =>
            {
                UserChoice = Action.DownloadAndInstallLater;
                _parent.TaskDialogWindow.DialogResult = true;
            };

            __buttonDoNotSuggestUpdate.Click += (o, e) =>
            {
                UserChoice = Action.DoNotSuggestUpdate;
                _parent.TaskDialogWindow.DialogResult = true;
            };

            __buttonCancel.Click += (o, e) =>
            {
                UserChoice = Action.Cancel;
                // Only Cancel yields false; the other three yield true, so callers must read
                // UserChoice to tell them apart.
                _parent.TaskDialogWindow.DialogResult = false;
            };
        }
    }
}
