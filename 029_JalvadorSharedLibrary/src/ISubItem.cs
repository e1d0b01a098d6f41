/*
 * Declares a sub item that belongs to a parent project item, has its own descriptor, and can be
 * renamed.
 */
namespace Jalvador.SharedLibrary
{
    using Jalvador.CommunicationsLibrary;

    public interface ISubItem : ISubItemBase, IItemBase, INamedItem, INamedItemBase
    {
        ISubItemDescriptor Descriptor { get; }
        void Rename(string newName);
    }

    public interface ISubItemBase
    {
        IProjectItem Parent { get; }
    }
}
