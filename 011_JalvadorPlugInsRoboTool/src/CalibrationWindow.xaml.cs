/*
 * Hosts a robot-type-specific calibration page inside a dialog and relays the Apply and
 * home-position-from-encoders commands to that page. The constructor asks RobotStaticData for a
 * page factory by robot type, binds the new page to the RobotVM and places it in __ContentHolder.
 * Each CanExecute and Execute handler goes through the two Forward_ helpers. These re-issue the
 * same RoutedCommand with the hosted page as target, so the page's own command bindings decide
 * whether the command runs and do the work. A handled Apply sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    partial class CalibrationWindow : TWindow
    {
        public RobotVM Robot { get; private set; }

        public static readonly DependencyProperty CancelBtnContentProperty =
            DependencyProperty.Register("CancelBtnContent", typeof(Object), typeof(CalibrationWindow), new PropertyMetadata(StrCancel));

        public object CancelBtnContent
        {
            get { return GetValue(CancelBtnContentProperty); }
            set { SetValue(CancelBtnContentProperty, value); }
        }

        internal CalibrationWindow(RobotVM r)
        {
            this.Robot = r;
            this.Title = string.Format(Properties.Localizable.StrRobot0Calibration1, r.Robot.Index, RobotDefToNameConverter.Convert(r.Robot.RobotName, r.Robot.RobotType));

            // Must run before the content is set, because __ContentHolder exists only after
            // InitializeComponent.
            InitializeComponent();

            RobotCalibrationUIFactotyDelegate del = RobotStaticData.GetCalibrationUIFactory(r.Robot.RobotType);
            // With no factory for this robot type the holder stays empty, and both forwarded
            // commands then report CanExecute as false.
            if(del != null)
            {
                RobotDefPage p = del();
                p.DataContext = r;
                __ContentHolder.Content = p;
            }
        }

        private void Forward_Cmd_CanExecute(RoutedCommand cmd, object sender, CanExecuteRoutedEventArgs e)
        {
            // Stops the query from bubbling further, so when the content is not an input element
            // the default CanExecute of false stands.
            e.ContinueRouting = false;
            if(__ContentHolder.Content is IInputElement)
            {
                e.CanExecute = cmd.CanExecute(e.Parameter, (IInputElement)__ContentHolder.Content);
            }
        }

        private void Forward_Cmd_Execute(RoutedCommand cmd, object sender, ExecutedRoutedEventArgs e)
        {
            if (__ContentHolder.Content is IInputElement)
            {
                try
                {
                    // An ApplicationException from the page's handler leaves Handled false, which
                    // keeps the dialog open in Cmd_Apply_Execute.
                    cmd.Execute(e.Parameter, (IInputElement)__ContentHolder.Content);
                    e.Handled = true;
                }
                catch (ApplicationException)
                {
                    e.Handled = false;
                }
            }
        }

        private void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Forward_Cmd_CanExecute(StaticCommands.Cmd_Apply, sender, e);
        }

        private void Cmd_Apply_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Forward_Cmd_Execute(StaticCommands.Cmd_Apply, sender, e);
            if(e.Handled)
            {
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // its caller.
                this.DialogResult = true;
            }
        }

        private void Cmd_CalibrationHomeposFromEncoders_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Forward_Cmd_CanExecute(StaticCommands.Cmd_CalibrationHomeposFromEncoders, sender, e);
        }

        private void Cmd_CalibrationHomeposFromEncoders_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Forward_Cmd_Execute(StaticCommands.Cmd_CalibrationHomeposFromEncoders, sender, e);
        }
    }
}
