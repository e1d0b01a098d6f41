using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.RoboTool.Properties;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class RoboToolResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Each thread builds and keeps its own dictionary on first access, so its resources are
        /// never shared across threads.
        /// </summary>
        [ThreadStatic]
        private static RoboToolResourceDictionary _instance;
        public static RoboToolResourceDictionary Instance { get { return _instance ?? (_instance = new RoboToolResourceDictionary()); } }

        static readonly Type _myType = typeof(RoboToolResourceDictionary);

        public static readonly RoutedUICommand Cmd_RoboTool = new RoutedUICommand(Localizable.StrStartRobotConfiguration, "Cmd_RoboTool", _myType);

        public RoboToolResourceDictionary()
        {
            InitializeComponent();
        }

        private void OnUpdateRobotInfoFromController_Click(object sender, RoutedEventArgs e)
        {
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, delegate
            {
                RoboDataService data = RoboDataService.GetSingleton();
                // Options.All requests a full refresh of the controller data. Exceptions are
                // routed through the main window's try/catch helper.
                data.UpdateControllerData(RoboData.Options.All);
            });
        }
    }
}
