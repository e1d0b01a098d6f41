/*
 * WPF panel for a PickPoint mode: it mirrors the mode's picked point into the Point and HasPoint
 * dependency properties and updates them whenever the mode raises DataReady. Apply is enabled only
 * while the mode has valid data; apply and discard end the mode without or with cancel. The mode
 * buttons switch the pick method, such as a single point, a midpoint, a circle center or a sphere
 * center, and then end any child modes the picker has running.
 */
using System;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Themes;
using System.Windows.Input;
using DX = SharpDX;
using System.Windows.Media.Media3D;
using Jalvador.BaseLib;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Interaction logic for PickPointWindow.xaml
    /// </summary>
    public partial class PickPointWindow : ModePanel
    {
        private static Type MyType = typeof(PickPointWindow);
        /// <summary>
        /// Point holds the last valid pick converted to a WPF Point3D; HasPoint tells the bindings
        /// whether it is current.
        /// </summary>
        public static readonly DependencyProperty PointProperty = DependencyProperty.Register("Point", typeof(Point3D), MyType);
        public static readonly DependencyProperty HasPointProperty = DependencyProperty.Register("HasPoint", typeof(bool), MyType);

        private PickPoint _mode;
        public PickPointWindow(PickPoint mode)
        {
            DataContext = this;
            _mode = mode;
            // The DataReady handler is attached and data loaded before InitializeComponent, so
            // bindings see the current point as soon as the XAML is built.
            _mode.DataReady += OnDataReady;
            LoadData();
            InitializeComponent();
        }
        /// <summary>
        /// Static, so a single converter instance serves every window.
        /// </summary>
        public static readonly IMultiValueConverter MyModeCheckConverter = new ModeCheckConverter<PickPoint.Mode, PickPoint>();
        public PickPoint Mode { get { return _mode; } }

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

        private void OnDataReady(object sender, EventArgs e)
        {
            LoadData();
        }
        private void LoadData()
        {
            if (_mode.HasValidData)
            {

                Vector3 p = _mode.Point;
                // Converts the SharpDX vector component by component into the WPF type that the
                // Point property holds.
                Point3D pos = new Point3D(p.X, p.Y, p.Z);
                SetValue(PointProperty, pos);
                SetValue(HasPointProperty, BoxedBool.True);
            }
            else SetValue(HasPointProperty, BoxedBool.False);

        }

        protected override void OnApplyCanExecute(CanExecuteRoutedEventArgs e)
        {
            // Apply stays disabled until the mode holds a valid point.
            e.CanExecute = Mode.HasValidData;
        }



        private void OnPickSngleMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickPoint.Mode.Single;
            // The new pick method is set first, then the picker's child modes are ended through
            // the mode manager, so no step of the previous method stays active.
            _mode.EndChildModes();
        }


        private void OnPickMiddleMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickPoint.Mode.Middle;
            _mode.EndChildModes();
        }

        private void OnPickCircleCentreMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickPoint.Mode.Center3Circle;
            _mode.EndChildModes();
        }

        private void OnPickSphereCentreMode_Click(object sender, RoutedEventArgs e)
        {
            _mode.PickMode = PickPoint.Mode.Center4Sphere;
            _mode.EndChildModes();
        }
    }
}
