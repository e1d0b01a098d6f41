/*
 * Turns the panel's pick buttons into calls on the PickCardanShaft mode it is built with, and that
 * mode also serves as the data context for the panel's bindings. Each click handler forwards to
 * the matching Pick method on the mode. Apply and Discard both end the mode, passing false and
 * true respectively to End. Apply is enabled only while the mode reports no errors.
 */
namespace Jalvador.PlugIns.Visualization3D.Modes
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>Interaction logic for PickCardanShaftWindow.xaml</summary>
    public partial class PickCardanShaftWindow : ModePanel
    {
        /// <summary>
        /// The only state the panel holds, set once in the constructor and shared by every handler
        /// below.
        /// </summary>
        private PickCardanShaft _mode;

        internal PickCardanShaftWindow(PickCardanShaft mode)
        {
            // The data context is assigned before InitializeComponent, so bindings built from the
            // XAML find the mode as soon as they are created.
            DataContext = _mode = mode;
            InitializeComponent();
        }

        /// <summary>
        /// Returns true once End(false) has been called on the mode.
        /// </summary>
        protected override bool OnApply()
        {
            _mode.End(false);
            return true;
        }

        /// <summary>
        /// Same as OnApply but passes true to End, so the only difference between the two buttons
        /// is that flag.
        /// </summary>
        protected override bool OnDiscard()
        {
            _mode.End(true);
            return true;
        }

        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            // Disables the Apply command while the mode has errors, so HasErrors decides when the
            // user may apply.
            e.CanExecute = !_mode.HasErrors;
        }

        /// <summary>
        /// This and the handlers below call the matching mode method directly, with no checks of
        /// their own.
        /// </summary>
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

        private void OnPickLinearDirection_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickLinearDirection();
        }

        private void OnPickHinge3Base_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge3Base();
        }

        private void OnPickHinge3Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge3Direction();
        }

        private void OnPickHinge4Base_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge4Base();
        }

        private void OnPickHinge4Direction_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickHinge4Direction();
        }

        private void OnPickOutputDirection_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickOutputDirection();
        }
    }
}
