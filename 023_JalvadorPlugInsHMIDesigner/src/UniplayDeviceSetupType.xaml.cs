/*
 * Lets the user choose online, offline or cancel inside a task dialog, storing the choice in
 * Action and reporting it through the parent window's DialogResult: true for either setup mode,
 * false for cancel.
 */
using Pelrorix.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class UniplayDeviceSetupType : UserControl
    {
        public enum UserChoice
        {
            Online = 0,
            Offline = 1,
            Cancel = 2
        }

        private readonly TaskDialogWindow _parentWindow;

        public UserChoice Action { get; private set; }

        public UniplayDeviceSetupType(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            // Starts as Cancel, so closing the dialog without pressing any button still reads as
            // cancelled.
            Action = UserChoice.Cancel;
            InitializeComponent();

            __buttonOnLine.Click += (sender, e) =>
            {
                Action = UserChoice.Online;
                _parentWindow.DialogResult = true;
            };
            __buttonOffLine.Click += (sender, e) =>
            {
                Action = UserChoice.Offline;
                _parentWindow.DialogResult = true;
            };
            __buttonCancel.Click += (sender, e) =>
            {
                Action = UserChoice.Cancel;
                // False lets callers that only check DialogResult tell cancel apart from both
                // setup modes.
                _parentWindow.DialogResult = false;
            };
        }
    }
}
