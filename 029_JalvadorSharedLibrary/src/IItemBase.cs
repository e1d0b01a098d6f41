using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base contract for project items that have files, child items and a descriptor.
    /// </summary>
    public interface IItemBase :
        INamedItem, INamedItemBase, INotifyPropertyChanged, IDisposable
    {
        string FileName { get; }
        string FileNameAndPath { get; }
        IItemDescriptorBase Descriptor { get; }
        /// <summary>
        /// The origin tells the item how it was added to the project (a new item when not given).
        /// </summary>
        void OnAddedByUser(FrameworkElement sender, ItemOrigin origin = ItemOrigin.New);
        /// <summary>
        /// When deleteLocalFiles is false, the sub-item's files stay on disk.
        /// </summary>
        void RemoveSubItem(ISubItem item, bool deleteLocalFiles);
        void OnDelete();
        IEnumerable<IItemBase> ChildItems { get; }
        IProject Project { get; }
        bool IsEditableItem { get; }
        bool CanDelete { get; }
    }
}
