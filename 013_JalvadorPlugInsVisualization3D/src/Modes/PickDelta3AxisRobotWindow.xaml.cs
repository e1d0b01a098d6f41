/*
 * Side panel for the mode that builds a three-axis delta robot. Its DataContext is the mode
 * itself. Button clicks forward to the mode's pick methods for each axis origin and direction, and
 * for each passive joint's L, R and E origins. Central-axis edit and remove act on the cardan
 * shaft bound to the clicked button. Apply ends the mode keeping its results, and is allowed only
 * while the mode reports no errors. Discard ends it with cancel set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.Visualization3D.Themes;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Interaction logic for PickDelta3AxisRobotWindow.xaml
    /// </summary>
    public partial class PickDelta3AxisRobotWindow : ModePanel
    {
        /// <summary>
        /// Set once in the constructor and used by every handler, so it must not be null.
        /// </summary>
        private PickDelta3AxisRobot _mode;
        internal PickDelta3AxisRobot Mode { get { return _mode; } }

        internal PickDelta3AxisRobotWindow(PickDelta3AxisRobot mode)
        {
            // The DataContext is assigned before InitializeComponent, so bindings created while
            // the XAML loads already resolve against the mode.
            DataContext = _mode = mode;
            InitializeComponent();
        }

        protected override bool OnApply()
        {
            // The false argument means not cancelled, so the mode keeps what was picked. Returning
            // true reports that the apply was handled.
            _mode.End(false);
            return true;
        }

        protected override bool OnDiscard()
        {
            // The true argument cancels the mode, which discards its picks.
            _mode.End(true);
            return true;
        }

        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            // Apply stays disabled as long as the mode reports errors.
            e.CanExecute = !_mode.HasErrors;
        }

        private void OnActiveJointType_Click(object sender, RoutedEventArgs e)
        {
            // Opens the named joint-type menu with the mode as its data, placed at the clicked
            // element.
            Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "JointTypeContextMenu", _mode,
                (UIElement)sender);
        }

        private void OnPickAxis1Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis1Origin();
        }

        private void OnPickAxis1Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis1Direction();
        }

        private void OnPickAxis2Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis2Origin();
        }

        private void OnPickAxis2Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis2Direction();
        }

        private void OnPickAxis3Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis3Origin();
        }

        private void OnPickAxis3Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis3Direction();
        }

        private void OnPickPassive1LOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive1LOrigin();
        }

        private void OnPickPassive1ROrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive1ROrigin();
        }

        private void OnPickPassive1EOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive1EOrigin();
        }

        private void OnPickPassive2LOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive2LOrigin();
        }

        private void OnPickPassive2ROrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive2ROrigin();
        }

        private void OnPickPassive2EOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive2EOrigin();
        }

        private void OnPickPassive3LOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive3LOrigin();
        }

        private void OnPickPassive3ROrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive3ROrigin();
        }

        private void OnPickPassive3EOrigin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive3EOrigin();
        }

        private void OnAddCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            _mode.AddCentralAxis();
        }

        private void OnEditCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            // A button whose DataContext is not a PickCardanShaft, or a sender that is not a
            // button, is ignored. The same check applies to remove below.
            Button button = sender as Button;
            if (button != null)
            {
                PickCardanShaft shaft = button.DataContext as PickCardanShaft;
                if (shaft != null)
                    _mode.EditCentralAxis(shaft);
            }
        }

        private void OnRemoveCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                PickCardanShaft shaft = button.DataContext as PickCardanShaft;
                if (shaft != null)
                    _mode.RemoveCentralAxis(shaft);
            }
        }
    }
}
