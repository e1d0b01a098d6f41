using System.Collections.Generic;
using System.Linq;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the dialog shown when the controller's project is not the one selected: open a
    /// known project that matches the controller (by name or by connection) or create a new one.
    /// </summary>
    public partial class ProjectNameMismatchAction
    {
        public enum ActionType
        {
            UseControllerProject,
            CreateNewProject
        }

        public ActionType Action { get; private set; }

        /// <summary>
        /// Path of the known project chosen for UseControllerProject.
        /// </summary>
        public string SelectedProjectPath
        {
            get { return (__projects.SelectedItem as WorkHistoryEntry)?.Path; }
        }

        public string CurrentProjectPath { get; private set; }

        public string ControllerProjectName { get; private set; }

        /// <summary>
        /// Known projects with the controller's project name first, then those last used on the
        /// same connection.
        /// </summary>
        public IEnumerable<WorkHistoryEntry> Matches { get; private set; }

        public ProjectNameMismatchAction(TaskDialogWindow parentWindow, MainWindow mainWindow, IEnumerable<WorkHistoryEntry> nameMatch,
                                         IEnumerable<WorkHistoryEntry> pathMatch, string currentProjectPath, string controllerProjectName)
        {
            CurrentProjectPath = currentProjectPath;
            ControllerProjectName = controllerProjectName;
            Matches = (nameMatch ?? Enumerable.Empty<WorkHistoryEntry>()).Concat(pathMatch ?? Enumerable.Empty<WorkHistoryEntry>()).Distinct().ToList();
            DataContext = this;
            Action = ActionType.CreateNewProject;

            InitializeComponent();

            __projects.SelectedIndex = 0;
            __btnUseControllerProject.Click += (o, e) =>
            {
                if (SelectedProjectPath == null)
                    return;
                Action = ActionType.UseControllerProject;
                parentWindow.DialogResult = true;
            };
            __btnCreateNewProject.Click += (o, e) =>
            {
                Action = ActionType.CreateNewProject;
                parentWindow.DialogResult = true;
            };
        }
    }
}
