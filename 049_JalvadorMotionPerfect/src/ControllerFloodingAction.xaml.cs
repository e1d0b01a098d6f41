/*
 * Dialog content with three choices. Each button stores its choice in Action and sets the parent
 * window's DialogResult: true for HALT and Continue, false for Cancel. The caller reads Action
 * once the window has a result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerFloodingAction.xaml
    /// </summary>
    public partial class ControllerFloodingAction
    {
        public enum ActionType
        {
            HALT,
            Continue,
            Cancel
        }

        public ActionType Action { get; private set; }

        public ControllerFloodingAction(TaskDialogWindow parentWindow)
        {
            // Default for when the window gets a result without any button being pressed.
            Action = ActionType.Cancel;
            InitializeComponent();
            __btnHALT.Click += (o, e) => 
            {
                Action = ActionType.HALT;
                parentWindow.DialogResult=true;
            };
            __btnContinue.Click += (o, e) =>
            {
                Action = ActionType.Continue;
                parentWindow.DialogResult = true;
            };
            __btnCancel.Click += (o, e) =>
            {
                Action = ActionType.Cancel;
                parentWindow.DialogResult = false;
            };
        }

    }
}
