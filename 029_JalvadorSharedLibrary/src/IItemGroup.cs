/*
 * A named group of groupable items inside a project, owned by a group manager. It carries a sort
 * ID, a type and flags for modify, delete and rename, and it loads its content through
 * LoadContent. It is saved through an XmlWriter and read back from an XmlElement. IsSupportedBy
 * checks a controller and returns a message through an out parameter. SupportsItemsOfType checks
 * an item descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IItemGroup :
        IGroupableItem, INamedItemBase, INotifyPropertyChanged, IDisposable
    {
        IGroupManager Manager { get; }
        int SortId { get; }
        string Type { get; }
        bool CanBeModified { get; }
        bool CanBeDeleted { get; }
        bool CanBeRenamed { get; }
        string DecoratedDisplayName { get; }
        void LoadContent();
        void SaveAsXml(XmlWriter sw);
        void LoadFromXml(XmlElement xmlItem);
        bool IsSupportedBy(IController controller, out string errorMessage);
        bool SupportsItemsOfType(IProjectItemDescriptor descriptor);
        IEnumerable<IGroupableItem> Items { get; }
        /// <summary>
        /// Tells the group an item moved; removed says whether it left or arrived.
        /// </summary>
        void OnItemMoved(IGroupableItem item, bool removed);
        bool IsVisible { get; }
        string FullName { get; }
    }
}
