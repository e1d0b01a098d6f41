/*
 * Builds tree-view item styles for tasks, passing the program item styles, normal and in-package,
 * to the base factory as getters.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.PlugIns.IEC61131_3.Views.Panels.TasksBrowser
{
    class TaskTreeViewItemStyleFactory : TreeViewItemStyleFactory
    {
        public TaskTreeViewItemStyleFactory(IProjectItemDescriptor descriptor)
            : base(descriptor, () => IECResourceDictionary.ProgramTreeViewItemStyle, () => IECResourceDictionary.ProgramTreeViewItemStyleInPackage)
        { }
    }
}
