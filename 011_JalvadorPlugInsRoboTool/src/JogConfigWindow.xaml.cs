/*
 * A dialog that holds a robot data service and one runtime robot definition. It makes itself the
 * binding source, and closes with a true result when OK is clicked.
 */
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.Themes;


namespace Jalvador.PlugIns.RoboTool {
  public partial class JogConfigWindow : TWindow, IHelp {
    public string HelpKeyword {
      get {
        return "MotionPerfect/Robot_Tool";
      }
    }
    public RoboDataService Container {
      get;
      private set;
    }
    public RoboData.RuntimeRobotDef Target {
      get;
      private set;
    }

    public JogConfigWindow(RoboDataService container, RoboData.RuntimeRobotDef target) {
      Container = container;
      Target = target;
      // This is set before InitializeComponent, so bindings created while the markup loads can
      // resolve against Container and Target.
      DataContext = this;
      InitializeComponent();
    }

    private void OK_Click(object sender, RoutedEventArgs e) {
      DialogResult = true;
    }
  }
}
