using System;
using System.Windows;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for SelectStartupModeAction.xaml: the user chooses the connection state
    /// the program starts in; each button closes the dialog with DialogResult true.
    /// </summary>
    public partial class SelectStartupModeAction
    {
        private TaskDialogWindow _parentWindow;

        public SelectStartupModeAction(TaskDialogWindow parentWindow)
        {
            if (parentWindow == null)
                throw new ArgumentNullException("parentWindow");

            _parentWindow = parentWindow;
            ConnectionState = ConnectionState.Disconnected;
            InitializeComponent();
        }

        /// <summary>
        /// Stays Disconnected unless a mode is chosen.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get;
            private set;
        }

        private void Select(ConnectionState state)
        {
            ConnectionState = state;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
        }

        private void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            Select(ConnectionState.ConnSync);
        }

        private void ToolButton_Click(object sender, RoutedEventArgs e)
        {
            Select(ConnectionState.ConnTool);
        }

        private void DirectButton_Click(object sender, RoutedEventArgs e)
        {
            Select(ConnectionState.ConnDirect);
        }

        private void DisconnectedButton_Click(object sender, RoutedEventArgs e)
        {
            Select(ConnectionState.Disconnected);
        }
    }
}
