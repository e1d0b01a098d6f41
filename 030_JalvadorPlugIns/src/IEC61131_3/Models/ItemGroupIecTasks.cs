/*
 * Tree group for IEC 61131-3 tasks, with program type VS_TASK and sort id 10, registered like the
 * library group and mapped for drag-and-drop to ContainerTask. GetOrCreate reuses an existing
 * group with the same id from the project or controller, or constructs one. The UI factory wires
 * LaunchTaskManager with a localized hint and an icon; it builds the project's active task
 * configuration and shows the task manager dialog for it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class ItemGroupIecTasks : ItemGroupIecBase
    {
        public const string IEC_TASKS_GROUP_ID = "CEFF4899-045A-473D-A3E2-E1E1DC6476E8";

        public static void Register()
        {
            ItemGroupFactoryRegistry.RegisterFactory(IEC_TASKS_GROUP_ID,
                 "Group", Factory);

            ItemGroupUIFactoryRegistry.RegisterFactory(IEC_TASKS_GROUP_ID,
                "Group", UIFactory);

            DragDropManager.AddDragDropMapping(typeof(ItemGroupIecTasks), typeof(ContainerTask));
        }

        public static void Unregister()
        {
            ItemGroupFactoryRegistry.UnregisterFactory(IEC_TASKS_GROUP_ID,
                "Group");
            ItemGroupUIFactoryRegistry.UnregisterFactory(IEC_TASKS_GROUP_ID,
                "Group");
        }

        private ItemGroupIecTasks(Jalvador.SharedLibrary.IGroupManager project)
            : base(IEC_TASKS_GROUP_ID, 10, "Group",
                  "IEC 61131-3 Tasks", CommunicationsLibrary.ProgramType_t.VS_TASK, project)
        {
        }

        /// <summary>
        /// A project with null Groups returns null. A null project makes the controller the
        /// manager. When neither yields a manager, the result is null.
        /// </summary>
        public static IItemGroup GetOrCreate(IProject project, IController controller)
        {
            if (project != null)
            {
                if (project.Groups == null)
                {
                    return null;
                }
            }

            IItemGroup group = null;

            var mgr = (IGroupManager)project ?? controller;
            if (mgr != null)
            {
                group = mgr.Groups.FirstOrDefault(g => g.Id == IEC_TASKS_GROUP_ID);
                if (group != null)
                {
                    return group;
                }

                group = new ItemGroupIecTasks(mgr);
            }
            return group;
        }

        /// <summary>
        /// Returns false for any group that is not an ItemGroupIecTasks. The group must be held by
        /// an IProject, because Project is null when the manager is a controller and its Controller
        /// is then read. The active configuration is disposed as soon as ShowChildDialog returns.
        /// </summary>
        private static bool LaunchTaskManager(IMainWindow mw, IItemGroup group)
        {
            ItemGroupIecTasks iec_group = group as ItemGroupIecTasks;
            if (iec_group == null)
            {
                return false;
            }

            using (TaskManagement.ProjectActiveConfiguration activeConfig =
                TaskManagement.TaskConfigurationManager.GetInstance(iec_group.Project).BuildProjectActiveConfiguration(iec_group.Project.Controller))
            {
                var dlg = new Views.TaskManagement.TaskManager(activeConfig, mw);
                mw.ShowChildDialog(null, dlg);
            }

            return true;
        }
        #region IItemGroupFactory and IItemGroupUIFactory implementation
        public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl(
            (id, name, project, controller) => { return GetOrCreate(project, controller); }
        );

        /// <summary>
        /// Ignores both arguments and returns the task-group menu from the shared resources, or
        /// null when that entry is not a ContextMenu.
        /// </summary>
        private static ContextMenu AppendTaskManagementCommands(ContextMenu menu, IItemGroup group)
        {
            return IECResourceDictionary.Instance["ContextMenu_TaskGroup"] as ContextMenu;            
        }
        public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl(
            ((menu, undo, group, window) =>
            {
                return AppendTaskManagementCommands(menu, group);
            }),
            LaunchTaskManager,
            Properties.Localizable.StrDouble_clickToOpenTaskManagement,
            SharedLibrary.Themes.IconSet.IECTaskManagement_16);
        #endregion
    }
}
