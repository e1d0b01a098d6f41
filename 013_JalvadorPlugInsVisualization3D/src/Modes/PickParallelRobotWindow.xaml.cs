/*
 * Code-behind for the window that creates or edits a parallel robot kinematics group. It holds no
 * state of its own: the PickParallelRobot mode is both its DataContext and the target of every
 * button handler, so picks and list edits all go through the mode. Buttons inside list rows find
 * their item through the button's DataContext. If the sender is not a Button or its item has a
 * different type, the click does nothing.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.Lib3D;
using Jalvador.PlugIns.Visualization3D.Properties;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// The user interface for creating or editing a parallel robot kinematics group.
    /// </summary>
    public partial class PickParallelRobotWindow
    {
        private readonly PickParallelRobot _mode;

        /// <summary>
        /// The mode this window is part of.
        /// </summary>
        internal PickParallelRobot Mode => _mode;

        /// <summary>
        /// Initializes the window.
        /// </summary>
        /// <param name="mode">The mode this window is part of.</param>
        internal PickParallelRobotWindow(PickParallelRobot mode)
        {
            // The mode is assigned before InitializeComponent, so bindings created while the XAML
            // loads already see it as their source.
            DataContext = _mode = mode;
            InitializeComponent();
        }

        /// <inheritdoc/>
        protected override bool OnApply()
        {
            // Ending with cancel set to false keeps the edit, while OnDiscard below passes true to
            // drop it.
            _mode.End(false);
            return true;
        }

        /// <inheritdoc/>
        protected override bool OnDiscard()
        {
            _mode.End(true);
            return true;
        }

        /// <inheritdoc/>
        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            // Apply is enabled only while the mode reports no validation errors, so an incomplete
            // group cannot be committed.
            e.CanExecute = !_mode.HasErrors;
        }

        private void OnActiveJointType_Click(object sender, RoutedEventArgs e)
        {
            // Shows the joint type menu with the mode as its data, anchored to the clicked
            // element.
            Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "JointTypeContextMenu", _mode, (UIElement)sender, null);
        }

        private void OnPickBaseDirection_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickBaseDirection();
        }

        private void OnPickAxis1Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis1Origin();
        }

        private void OnPickAxis2Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickAxis2Origin();
        }

        private void OnPickPassive1Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive1Origin();
        }

        private void OnPickPassive2Origin_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive2Origin();
        }

        private void OnPickPassive1End_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive1End();
        }

        private void OnPickPassive2End_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickPassive2End();
        }

        private void OnAddCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            // The central axes section is expanded before adding, so the new entry is visible at
            // once.
            exCentralAxes.IsExpanded = true;
            _mode.AddCentralAxis();
        }

        private void OnEditCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickCardanShaft info)
                _mode.EditCentralAxis(info);
        }

        private void OnRemoveCentralAxis_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickCardanShaft info)
                _mode.RemoveCentralAxis(info);
        }

        private void OnAddAuxAxis_Click(object sender, RoutedEventArgs e)
        {
            exAuxAxes.IsExpanded = true;
            // A new auxiliary axis is created with a null argument and immediately given one
            // reference axis, so it never starts empty.
            _mode.AddAuxAxis(null).AddRefAxis();
        }

        private void OnPickAuxOrigin_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickParallelRobot.AuxAxisInfo info)
                _mode.PickAuxOrigin(info);
        }

        private void OnRemoveAuxAxis_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickParallelRobot.AuxAxisInfo info)
                _mode.RemoveAuxAxis(info);
        }

        private void OnNegate_Click(object sender, RoutedEventArgs e)
        {
            // Flipping the sign turns a scale of 0.5 into -0.5, and clicking again restores it.
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickParallelRobot.RefAxisInfo info)
                info.Scale = -info.Scale;
        }

        private void OnAddRefAxis_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickParallelRobot.AuxAxisInfo info)
                info.AddRefAxis();
        }

        private void OnRemoveRefAxis_Click(object sender, RoutedEventArgs e)
        {
            // The row holds only the reference, so removal goes through its AuxAxis back-reference
            // to the owning Refs collection.
            if ((sender as System.Windows.Controls.Button)?.DataContext is PickParallelRobot.RefAxisInfo info)
                info.AuxAxis.Refs.Remove(info);
        }
    }
}
