/*
 * Keeps a target ObservableCollection in step with a source collection, with each target item
 * built from its source item by a creator the caller supplies. The constructor subscribes to the
 * source's change events through CollectionChangedEventManager and then copies the existing items.
 * Later changes arrive through ReceiveWeakEvent and are replayed by index onto the target, run
 * through TargetContext when one is set. Because the subscription is weak, the source does not
 * keep the reflector alive, so whoever needs the updates must hold a reference to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides weak linkage between a "source" observable collection 
    /// and a "target" observable collection, providing indirected
    /// updates and modifications from the source to the target owned by the link.
    /// </summary>
    public class ObservableCollectionReflector<TSource, TTarget, TTargetCollection>
        : IWeakEventListener
        where TTargetCollection : ObservableCollection<TTarget>, new()
    {
        TTargetCollection _target;
        Func<TSource, TTarget> _creator;

        /// <summary>
        /// The target observable collection.
        /// </summary>
        public TTargetCollection TargetCollection { get { return _target; } }
        public Dispatcher TargetContext { get; private set; }

        /// <summary>
        /// Initializes and links.
        /// </summary>
        public ObservableCollectionReflector(
          IEnumerable<TSource> source,
          Func<TSource, TTarget> creator,
          Dispatcher targetContext)
        {
            if (source == null) throw new ArgumentNullException("source");
            // Only collections that raise change notifications are accepted, since the mirroring
            // depends on them.
            if (!(source is INotifyCollectionChanged))
                throw new ArgumentException("source");
            if (creator == null) throw new ArgumentNullException("creator");

            _creator = creator;
            _target = new TTargetCollection();

            TargetContext = targetContext;

            CollectionChangedEventManager.AddListener(
              source as INotifyCollectionChanged,
              this);

            // The initial copy runs on the calling thread, not through TargetContext.
            foreach (TSource si in source)
                _target.Add(CreateTargetItem(si));
        }

        void ExecuteInTargetContext(Action action)
        {
            // With no Dispatcher, changes are applied at once on whichever thread raised the
            // source event.
            if (TargetContext != null) TargetContext.ExecuteInUIContext(action);
            else action();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The lambda captures insertIndex and advances it per item, so two new items
                    // at NewStartingIndex 3 land at positions 3 and 4.
                    int insertIndex = e.NewStartingIndex;
                    ExecuteInTargetContext(() =>
                    {
                        foreach (TSource si in e.NewItems) _target.Insert(insertIndex++, CreateTargetItem(si));
                    });
                    break;
                case NotifyCollectionChangedAction.Remove:
                    int removeIndex = e.OldStartingIndex;
                    // Each removal shifts later items down, so every item is removed at
                    // removeIndex.
                    ExecuteInTargetContext(() => { for (int i = 0; i < e.OldItems.Count; i++) _target.RemoveAt(removeIndex); });
                    break;
                case NotifyCollectionChangedAction.Move:
                    removeIndex = e.OldStartingIndex;
                    insertIndex = e.NewStartingIndex;
                    // Items move pairwise: with OldStartingIndex 0, NewStartingIndex 2 and one
                    // item, the call is Move(0, 2).
                    ExecuteInTargetContext(() => { for (int i = 0; i < e.NewItems.Count; i++) _target.Move(removeIndex + i, insertIndex + i); });
                    break;
                case NotifyCollectionChangedAction.Replace:
                    insertIndex = e.NewStartingIndex;
                    // Replaced positions get fresh items from the creator; the old target items
                    // are not reused.
                    ExecuteInTargetContext(() => { for (int i = 0; i < e.NewItems.Count; i++) _target[insertIndex + i] = CreateTargetItem((TSource)e.NewItems[i]); });
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ExecuteInTargetContext(() => _target.Clear());
                    break;
                default:
                    break;
            }
        }

        TTarget CreateTargetItem(TSource item)
        {
            return _creator(item);
        }

        #region IWeakEventListener Members

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Returning true tells the weak event manager the event was handled, even when the
            // arguments are not collection-change arguments; events from any other manager return
            // false.
            if (managerType == typeof(CollectionChangedEventManager))
            {
                NotifyCollectionChangedEventArgs ne = e as NotifyCollectionChangedEventArgs;
                if (ne != null) OnSourceCollectionChanged(sender, ne);
                return true;
            }
            else return false;
        }

        #endregion
    }
}
