/*
 * Holds three independent lists: library items, task containers registered as users, and library
 * containers registered as providers. Adding allows duplicates, and each Remove drops only the
 * first equal entry, as List<T>.Remove does. Nothing here links the lists to each other.
 */
using System.Collections.Generic;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    class LibraryItemType
    {
    }

    class LibraryItemPOU
    {
    }

    public class LibraryManager
    {
        private List<ILibraryItem> _items = new List<ILibraryItem>();
        private List<ContainerTask> _users = new List<ContainerTask>();
        private List<ContainerLibrary> _providers = new List<ContainerLibrary>();

        public void RegisterUser(ContainerTask user)
        {
            _users.Add(user);
        }
        public void RemoveUser(ContainerTask user)
        {
            _users.Remove(user);
        }
        public void AddProvider(ContainerLibrary provider)
        {
            _providers.Add(provider);
        }
        public void RemoveProvider(ContainerLibrary provider)
        {
            _providers.Remove(provider);
        }

        public void AddItem(ILibraryItem item)
        {
            _items.Add(item);
        }
        public void RemoveItem(ILibraryItem item)
        {
            _items.Remove(item);
        }
        /// <summary>
        /// Exposes the live list, so callers see later AddItem and RemoveItem calls.
        /// </summary>
        public IEnumerable<ILibraryItem> Items => _items;
    }
}
