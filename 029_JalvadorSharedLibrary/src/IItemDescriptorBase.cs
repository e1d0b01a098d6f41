/*
 * Describes a kind of project item: icon, friendly name, file extensions, capability flags, and
 * which item kinds it may contain or depend on. It turns a raw name into item, display and file
 * names.
 */
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IItemDescriptorBase
    {
        ResourceKey IconKey { get; }
        string FriendlyName { get; }
        IEnumerable<IItemDescriptorBase> SubItemDescriptors { get; }
        string GetItemName(string name);
        string GetDisplayName(string name);
        string GetFileName(string name);
        /// <summary>
        /// Both checks return a bool and give the reason through the out error string when they
        /// fail.
        /// </summary>
        bool CanBeItemName(IProject project, IItemBase item, string name, out string error);
        bool CanImport(IProject project, string itemFile, out string error);
        IEnumerable<string> FileExtensions { get; }
        bool CanBeParentOf(IItemDescriptorBase d);
        IEnumerable<IItemDescriptorBase> DependencyTypes { get; }
        ProjectItemTypeCapabilities Capabilities { get; }
        bool IsCapabilityEnabled(ProjectItemTypeCapabilities capability);
    }
}
