/*
 * Declares a descriptor that makes sub items, either created in a project with storage, context
 * descriptors and group info, or imported from a file.
 */
namespace Jalvador.SharedLibrary
{
    using System.Collections.Generic;
    using Jalvador.CommunicationsLibrary;

    public interface ISubItemDescriptor : IItemDescriptorBase
    {
        ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage, IEnumerable<IItemDescriptorBase> context, SelectItemGroupInfo groupInfo);
        ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo);
    }
}
