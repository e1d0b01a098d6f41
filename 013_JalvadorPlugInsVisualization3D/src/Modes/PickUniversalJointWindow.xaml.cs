/*
 * Code-behind for the panel of the universal-joint pick mode. Its bindings read from the mode
 * object, and every pick button simply forwards to the matching pick method on that mode. Apply
 * ends the mode with false and Discard ends it with true. The Apply command is enabled only while
 * the mode reports no errors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public partial class PickUniversalJointWindow : ModePanel
    {
        private PickUniversalJoint _mode;

        internal PickUniversalJointWindow(PickUniversalJoint mode) : base()
        {
            // The DataContext is set before InitializeComponent, so bindings created while the
            // markup loads already resolve against the mode.
            this.DataContext = _mode = mode;
            this.InitializeComponent();
        }

        protected override bool OnApply()
        {
            _mode.End(false);
            // Returning true in both OnApply and OnDiscard reports the action as handled once the
            // mode has been ended.
            return true;
        }
        protected override bool OnDiscard()
        {
            _mode.End(true);
            return true;
        }
        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            // This is re-queried by command routing, so Apply turns on and off as the mode's
            // HasErrors changes.
            e.CanExecute = !_mode.HasErrors;
        }
        private void OnActiveJointType_Click(object sender, RoutedEventArgs e)
        {
            // Opens the resource dictionary's "JointTypeContextMenu" anchored at the clicked
            // element, with the mode passed along for the menu to use.
            Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "JointTypeContextMenu", _mode, (UIElement)sender, null);
        }

        private void OnPickActiveDirection_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickActiveDirection();
        }

        private void OnPickHinge1Base_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge1Base();
        }

        private void OnPickHinge1Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge1Direction();
        }

        private void OnPickHinge2Base_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge2Base();
        }

        private void OnPickHinge2Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge2Direction();
        }

        private void OnPickOutputDirection_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickOutputDirection();
        }
    }
}
