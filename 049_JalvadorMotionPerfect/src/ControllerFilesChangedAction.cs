/*
 * Dialog content shown after controller files change. Each button sets SynchronizeImmediately,
 * sets the hosting TaskDialogWindow's DialogResult to true and closes it. Because both buttons
 * give the same DialogResult, the caller tells the choices apart by reading SynchronizeImmediately
 * after the window returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerFilesChangedAction.xaml
    /// </summary>
    public partial class ControllerFilesChangedAction
    {
        private TaskDialogWindow _parentWindow;
        public ControllerFilesChangedAction(TaskDialogWindow parentWindow)
        {
            // The window is required up front because both button handlers set its result and
            // close it.
            if (parentWindow == null)
                throw new ArgumentNullException("parentWindow");

            _parentWindow = parentWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Stays false until the synchronize button is pressed.
        /// </summary>
        public bool SynchronizeImmediately
        {
            get;
            set;
        }

        private void SynchronizeButton_Click(object sender, RoutedEventArgs e)
        {
            SynchronizeImmediately = true;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
        }

        private void SwitchToToolModeButton_Click(object sender, RoutedEventArgs e)
        {
            SynchronizeImmediately = false;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
        }
    }
}
