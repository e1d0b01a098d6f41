/*
 * Panel shown by PickDirection while its mode is active. Its DataContext is itself, not the mode.
 * It mirrors the mode's result into a Direction dependency property (as a Point3D) and a
 * HasDirection flag, refreshed at construction and on each DataReady. The mode switch buttons
 * change the pick mode and end child modes. Apply ends the mode keeping the result and is enabled
 * only when the mode holds valid data. Discard ends it cancelled.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using SharpDX;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public partial class PickDirectionWindow : ModePanel
    {
        private static System.Type MyType = typeof(PickDirectionWindow);
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            "Direction", typeof(Point3D), MyType);

        public static readonly DependencyProperty HasDirectionProperty = DependencyProperty.Register(
            "HasDirection", typeof(bool), MyType);

        /// <summary>
        /// One shared converter instance, typed for PickDirection's Mode enum and the PickDirection
        /// class.
        /// </summary>
        public static readonly IMultiValueConverter MyModeCheckConverter = new ModeCheckConverter<PickDirection.Mode, PickDirection>();

        private PickDirection _mode;

        public PickDirectionWindow(PickDirection mode)
        {
            DataContext = this;

            _mode = mode;
            // Subscribed before the first load so later results also reach the panel.
            // PickDirection raises DataReady only for valid results.
            _mode.DataReady += OnDataReady;
            // Loading before InitializeComponent means the properties already hold the mode's
            // current state when the XAML bindings are created.
            LoadData();
            InitializeComponent();
        }

        public PickDirection Mode { get { return _mode; } }

        protected override bool OnApply()
        {
            _mode.End(false);
            return true;
        }

        protected override bool OnDiscard()
        {
            _mode.End(true);
            return true;
        }

        void OnDataReady(object sender, System.EventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            if (_mode.HasValidData)
            {
                Vector3 dir = _mode.Direction;

                Point3D result_dir = new Point3D(dir.X, dir.Y, dir.Z);

                SetValue(DirectionProperty, result_dir);
                SetValue(HasDirectionProperty, BoxedBool.True);
            }
            else
            {
                // Only HasDirection is cleared. Direction keeps whatever value it last had.
                SetValue(HasDirectionProperty, BoxedBool.False);
            }
        }

        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Mode.HasValidData;
        }

        private void OnPickVectorMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickDirection.Mode.Vector;
            // Ending child modes after the switch stops any nested mode still running under the
            // old pick mode.
            _mode.EndChildModes();
        }

        private void OnPickPlaneNormalMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickDirection.Mode.PlaneNormal;
            _mode.EndChildModes();
        }
    }
}
