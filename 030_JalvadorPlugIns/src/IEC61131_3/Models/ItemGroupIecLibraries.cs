/*
 * Tree group for IEC 61131-3 library items, with program type IEC_LIBRARY and sort id 20. Register
 * adds the data and UI factories under the fixed group id with type "Group", and maps
 * drag-and-drop of this group to ContainerLibrary. Unregister removes both factories but leaves
 * the drag-and-drop mapping in place. GetOrCreate returns the manager's existing group with this
 * id, or constructs one, which adds itself to the manager through the base constructor.
 */
using System.Linq;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class ItemGroupIecLibraries : ItemGroupIecBase
    {
        public const string IEC_LIBS_GROUP_ID = "EA6AACEC-B96E-4017-B86D-C3F69A76713D";

        public static void Register()
        {
            ItemGroupFactoryRegistry.RegisterFactory(IEC_LIBS_GROUP_ID,
                "Group", Factory);

            ItemGroupUIFactoryRegistry.RegisterFactory(IEC_LIBS_GROUP_ID,
                "Group", UIFactory);

            DragDropManager.AddDragDropMapping(typeof(ItemGroupIecLibraries), typeof(ContainerLibrary));
        }

        public static void Unregister()
        {
            ItemGroupFactoryRegistry.UnregisterFactory(IEC_LIBS_GROUP_ID, "Group");
            ItemGroupUIFactoryRegistry.UnregisterFactory(IEC_LIBS_GROUP_ID, "Group");
        }

        private ItemGroupIecLibraries(Jalvador.SharedLibrary.IGroupManager project)
            :base(IEC_LIBS_GROUP_ID,20, "Group", "IEC 61131-3 Libraries", CommunicationsLibrary.ProgramType_t.IEC_LIBRARY, project)
        {
        }

        /// <summary>
        /// The controller is taken from the project itself. A null project therefore gives no
        /// manager and returns null.
        /// </summary>
        public static IItemGroup GetOrCreate(IProject project)
        {
            return GetOrCreate(project, project?.Controller);
        }

        /// <summary>
        /// A project with null Groups returns null without falling back to the controller. The
        /// controller acts as manager only when the project is null. Otherwise the project is
        /// searched by id, so repeated calls return the same instance.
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
                group = mgr.Groups.FirstOrDefault(g => g.Id == IEC_LIBS_GROUP_ID);
                if (group != null)
                {
                    return group;
                }

                group = new ItemGroupIecLibraries(mgr);
            }
            return group;
        }

        #region IItemGroupFactory and IItemGroupUIFactory implementation
        public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl(
            (id, name, project, controller) => { return GetOrCreate(project, controller); }
        );
        /// <summary>
        /// The menu and group arguments are ignored. The result is the shared resource entry cast
        /// with as, so it is null when the entry is missing or not a ContextMenu.
        /// </summary>
        private static ContextMenu AppendTaskManagementCommands(ContextMenu menu, IItemGroup group)
        {
            return IECResourceDictionary.Instance["ContextMenu_LibraryGroup"] as ContextMenu;
        }

        /// <summary>
        /// The second delegate always returns false.
        /// </summary>
        public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl(
            ((menu, undo, group, window) =>
            {
                return AppendTaskManagementCommands(menu, group);
            }),
            ((arg1, arg2) => false),
            string.Empty,
            SharedLibrary.Themes.IconSet.ProgramIECLibrary);
        #endregion
    }
}
