/*
 * Code behind the robot tool resource dictionary. It exposes a per-thread instance, a command that
 * opens the project's robot definitions in the guided editor, and a handler that reloads robot
 * data from the controller. The command is enabled only while the current project contains the
 * robot definitions item. Both handlers run their work inside the main window's try/catch helper.
 */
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
        /// ThreadStatic means each thread that reads Instance builds and keeps its own dictionary.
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

        /// <summary>
        /// The robot configuration opens the project's robot definitions program in its guided editor.
        /// </summary>
        private static ROBOT_DEFINITIONS_ProjectItem FindRobotDefinitions()
        {
            var project = MPSingletons.MainWindow?.Project;
            // Null when there is no main window or project, or when the project's IsProject is
            // false.
            return (project != null && project.IsProject) ? project.FindItemByName<ROBOT_DEFINITIONS_ProjectItem>(ROBOT_DEFINITIONS_ProjectItemDescriptor.SystemTaskName) : null;
        }

        private void Cmd_RoboTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Re-evaluated on each command query, so the menu and toolbar enable only while the
            // item exists.
            e.CanExecute = FindRobotDefinitions() != null;
        }

        private void Cmd_RoboTool_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, delegate
            {
                // The item is looked up again at execution time. If it is gone, or no hibernation
                // is produced, nothing opens.
                var item = FindRobotDefinitions();
                var hibernation = item == null ? null : ROBOT_DEFINITIONS_GuidedEditorControl.HibernationManager.Instance.CreateHibernation(item);
                if (hibernation != null)
                {
                    MPSingletons.MainWindow.OpenDocumentContent(hibernation, true);
                }
            });
        }

        private void OnUpdateRobotInfoFromController_Click(object sender, RoutedEventArgs e)
        {
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, delegate
            {
                RoboDataService data = RoboDataService.GetSingleton();
                // Requests every option in RoboData.Options.All from the controller.
                data.UpdateControllerData(RoboData.Options.All);
            });
        }
    }
}
