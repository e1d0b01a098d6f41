using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Jog control of the jog page: the robot to jog and its position; the jog arrows go to the
    /// host's button area. The robot moves while an arrow is held: the arrow's jog input (FWD_JOG
    /// or REV_JOG of the robot's axis for that direction) is switched on through its output.
    /// </summary>
    public partial class JogRobotControl : UserControl
    {
        /// <summary>
        /// The position last read (<see cref="OnReadPosition_Click"/>).
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(RoboData.RobotTarget), typeof(JogRobotControl), new PropertyMetadata(null));

        public RoboData.RobotTarget Position
        {
            get { return (RoboData.RobotTarget)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public JogRobotControl()
        {
            InitializeComponent();
        }

        private RoboDataService Service => this.GetDataContext<RoboDataService>() ?? RoboDataService.GetSingleton();

        /// <summary>
        /// The jog arrows: pressing one starts the jog in its direction, releasing it stops it.
        /// </summary>
        public object CreateButtonAreaContent()
        {
            var buttons = new JogButtonsControl();
            buttons.JogMouseLeftButtonDown += OnJogButtonDown;
            return buttons;
        }

        private void OnJogButtonDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Button;
            JogButtonsControl.Arrow arrow;
            if (button == null || !Enum.TryParse(button.Tag as string, out arrow))
            {
                return;
            }
            var model = Service?.JogModel;
            if (model == null)
            {
                return;
            }
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                model.Jog(arrow, true);
                MouseButtonEventHandler release = null;
                release = (s, a) =>
                {
                    button.PreviewMouseLeftButtonUp -= release;
                    MPSingletons.MainWindow.RunTryCatchBlock(() => model.Jog(arrow, false));
                };
                button.PreviewMouseLeftButtonUp += release;
            });
        }

        private void OnReadPosition_Click(object sender, RoutedEventArgs e)
        {
            var model = Service?.JogModel;
            if (model == null)
            {
                return;
            }
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                var pt = new RoboData.RobotTarget(0);
                if (model.GetPos(pt, RoboData.CoordSpace.World))
                {
                    Position = pt;
                }
            });
        }

        /// <summary>
        /// Jog state shared between the pages; one per <see cref="RoboDataService"/>.
        /// </summary>
        public class JogModel
        {
            private readonly RoboDataService _container;

            public JogModel(RoboDataService container)
            {
                _container = container;
            }

            /// <summary>
            /// The robot that is jogged: the selected one.
            /// </summary>
            private RoboData.RuntimeRobotDef Robot => _container.SelectedRobot;

            /// <summary>
            /// Switches the jog input of the arrow's direction on (start) or back off. The arrows in
            /// order (X, Y, Z translation, then X, Y, Z rotation) are the robot's axes in order;
            /// M jogs in reverse, P forward. Start drives the line to the level at which
            /// StopJoggingCommand sees the axis jogging (READ_OP equal to INVERT_IN), which the stop
            /// then clears.
            /// </summary>
            public void Jog(JogButtonsControl.Arrow arrow, bool start)
            {
                var robot = Robot;
                if (robot == null || !robot.IsDefined)
                {
                    throw new ApplicationException(Properties.Localizable.StrNotDefined);
                }
                int bit = (int)Math.Round(Math.Log((int)arrow, 2));
                int axisIndex = bit / 2;
                bool forward = (bit % 2) == 1;
                if (axisIndex >= robot.Axes.Length)
                {
                    return;
                }
                var axis = robot.Axes[axisIndex];
                var input = forward ? axis.FwdJog : axis.RevJog;
                if (input.Input < 0)
                {
                    throw new ApplicationException(forward
                        ? string.Format(Properties.Localizable.StrSelectForwardJogInputForAxis_0_, axis.Index)
                        : string.Format(Properties.Localizable.StrSelectReverseJogInputForAxis_0_, axis.Index));
                }
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    bool ok = start
                        ? JogOutput.Execute(MPSingletons.CommandQueue, input.Input, input.Invert, oc)
                        : RoboDataProvider.StopJoggingCommand.Execute(MPSingletons.CommandQueue, axis.MCAxis, oc);
                    if (!ok)
                    {
                        oc.ThrowCommandError();
                    }
                }, new SimpleCommunicationsContext(), 500);
            }

            /// <summary>
            /// Reads the selected robot's position into pt: its axes' DPOS, the kinematic group's
            /// Cartesian position (X, Y, Z, U, V, W in its active frames) for World, Base and Tool, or
            /// the joints' AXIS_DPOS for Joint. False when no robot is selected.
            /// </summary>
            public bool GetPos(RoboData.RobotTarget pt, RoboData.CoordSpace space)
            {
                var robot = Robot;
                if (robot == null || !robot.IsDefined || pt == null)
                {
                    return false;
                }
                string parameter = space == RoboData.CoordSpace.Joint ? "AXIS_DPOS" : "DPOS";
                var values = new double[6];
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    for (int i = 0; i < values.Length && i < robot.Axes.Length; ++i)
                    {
                        string text;
                        if (!AxisManipulate.ExecuteGet(MPSingletons.CommandQueue, parameter, robot.Axes[i].MCAxis, out text, oc))
                        {
                            oc.ThrowCommandError();
                        }
                        values[i] = Command.FromStringFromControllerToDouble(text.Trim());
                    }
                }, new SimpleCommunicationsContext(), 500);
                pt.X = values[0];
                pt.Y = values[1];
                pt.Z = values[2];
                pt.U = values[3];
                pt.V = values[4];
                pt.W = values[5];
                pt.IsJoint = space == RoboData.CoordSpace.Joint;
                pt.IsValid = true;
                return true;
            }

            /// <summary>
            /// Takes the jog settings stored with the tool window (the robot jogged) and keeps them
            /// as the service's <see cref="RoboDataService.JogConfig"/>.
            /// </summary>
            public void SetConfigFromXML(XElement config)
            {
                _container.JogConfig = config;
                int robot;
                if (config != null && int.TryParse((string)config.Attribute("Robot"), NumberStyles.Integer, CultureInfo.InvariantCulture, out robot)
                    && robot >= 0 && robot < _container.ControllerData.Robots.Length && _container.ControllerData.Robots[robot].IsDefined && _container.AllowSelectRobot)
                {
                    _container.SelectedRobot = _container.ControllerData.Robots[robot];
                }
            }

            public XElement SaveConfigToXML()
            {
                var robot = Robot;
                _container.JogConfig = robot == null ? null : new XElement("JogConfig", new XAttribute("Robot", robot.Index));
                return _container.JogConfig;
            }

            /// <summary>
            /// Counts the pages that jog. When the last one lets go, the robot's jogs are stopped.
            /// </summary>
            public static class InitHelper
            {
                private static int s_references;

                public class Reference : IDisposable
                {
                    private int _released;

                    public Reference()
                    {
                        Interlocked.Increment(ref s_references);
                    }

                    public void Dispose()
                    {
                        if (Interlocked.Exchange(ref _released, 1) == 0 && Interlocked.Decrement(ref s_references) == 0)
                        {
                            StopAll();
                        }
                    }
                }

                private static void StopAll()
                {
                    var service = MPSingletons.Controller == null ? null : RoboDataService.GetSingleton();
                    var robot = service?.SelectedRobot;
                    if (robot == null || !robot.IsDefined || MPSingletons.Controller.ConnectionState < ConnectionState.ConnDirect)
                    {
                        return;
                    }
                    MPSingletons.MainWindow.RunTryCatchBlock(() => CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        foreach (int axis in robot.AxisNumbers)
                        {
                            if (!RoboDataProvider.StopJoggingCommand.Execute(MPSingletons.CommandQueue, axis, oc))
                            {
                                oc.ThrowCommandError();
                            }
                        }
                    }, new SimpleCommunicationsContext(), 500));
                }
            }

            /// <summary>
            /// Drives a jog input from the PC: OP(line, level) on the output of the input's number.
            /// </summary>
            private class JogOutput : Command
            {
                public static bool Execute(CommandQueue commandQueue, int line, bool on, ICommunicationsContext context)
                {
                    return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "OP({0},{1})", line, on ? 1 : 0), context);
                }
            }
        }
    }
}
