using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An observable collection that also raises CollectionChanging: for added items once they are
    /// in the collection and before CollectionChanged, for removed items while they are still in
    /// it. AddRange adds many items with one notification of each kind.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>, INotifyCollectionChanging
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
        }

        public event NotifyCollectionChangingEventHandler CollectionChanging;

        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnCollectionChanging(NotifyCollectionChangingEventArgs e)
        {
            CollectionChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Adds the items at the end; listeners get one CollectionChanging (Add) for the whole
        /// range and one Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            var list = items.ToList();
            if (list.Count == 0)
                return;
            int startIndex = Count;
            foreach (var item in list)
                Items.Add(item);
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Add, startIndex, list.Count));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The same as AddRange.
        /// </summary>
        public void BulkAdd(IEnumerable<T> items)
        {
            AddRange(items);
        }

        protected override void InsertItem(int index, T item)
        {
            CheckReentrancy();
            Items.Insert(index, item);
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Add, index, 1));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            CheckReentrancy();
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, index, 1));
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            CheckReentrancy();
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, index, 1));
            T oldItem = Items[index];
            Items[index] = item;
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Add, index, 1));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected override void ClearItems()
        {
            CheckReentrancy();
            if (Count > 0)
                OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, 0, Count));
            base.ClearItems();
        }
    }
}
