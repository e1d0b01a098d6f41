using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The robot tree: the robots the controller's robot service defines, each with the
    /// controller axes of its joints.
    /// </summary>
    public partial class RobotTreeControl : UserControl, IToolControl, IHelp
    {
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Left);
        public static ToolFactory<RobotTreeControl> Factory { get; } = new ToolFactory<RobotTreeControl>(_defaultPosition);

        MyTool _tool;

        public string HelpKeyword { get { return "MotionPerfect/Robot_Tool"; } }
        public ITool Tool { get => _tool; }

        public IInputElement DefaultFocusedElement { get => __Tree; }

        public RobotTreeControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        class MyTool : Tool<RobotTreeControl>
        {
            internal MyTool(RobotTreeControl control) : base(control, RobotTreeControl.Factory)
            {
                Title = LocalResources.StringTable.mhRobotTreeWindow;
            }

            protected override void OnWakeUp()
            {
                // The robot service is the robot tool plug-in's; without it the tree stays empty.
                _control.__Tree.Items.Clear();
                var service = Controller?.GetAttachedObject("IRobotService") as IRobotService;
                if (service == null)
                    return;
                foreach (RobotDefinitionData robot in service.GetRobots())
                {
                    var node = new TreeViewItem { Header = string.Format("{0}: {1}", robot.Index, robot.Name), Tag = robot, IsExpanded = true };
                    foreach (int axis in robot.MCAxes)
                        node.Items.Add(new TreeViewItem { Header = "AXIS(" + axis + ")", Tag = axis });
                    _control.__Tree.Items.Add(node);
                }
            }
        }
    }
}
