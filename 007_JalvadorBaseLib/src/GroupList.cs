/*
 * Presents a list of groups as one flat, read-only list whose indices run through each group in
 * order. Access to the group list locks on _groups, which SyncRoot also exposes, and _version
 * rises on each group-level change so enumeration can detect it. Item-level mutators throw
 * NotSupportedException; only whole groups can be added, inserted, removed or cleared, and each
 * such change raises a Reset collection change and a Count property change after the lock is
 * released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Provides an IList interface over a collection of enumerable groups. This allows a single UI model to be
    /// created from a list of groups.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GroupList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IList, ICollection,
        INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the groups and is also the lock object for every member and for SyncRoot.
        /// </summary>
        protected List<IList<T>> _groups = new List<IList<T>>();

        /// <summary>
        /// The groups
        /// </summary>
        public IEnumerable<IList<T>> Groups
        {
            // Returns the live list itself, and reading it here takes no lock.
            get { return _groups; }
        }

        /// <summary>
        /// The version is incremented whenever group information is changed.
        /// </summary>
        private int _version;

        /// <summary>
        /// Inserts a group. This will notify collection changed
        /// </summary>
        /// <param name="index">Position of the new group</param>
        /// <param name="group">The group to insert</param>
        public void InsertGroup(int index, IList<T> group)
        {
            lock (_groups)
            {
                _groups.Insert(index, group);
                // Bumping the version makes any running enumerator throw on its next item.
                _version++;
            }

            // Raised outside the lock, so handlers that read the list do not run inside this
            // call's lock.
            NotifyCollectionChanged();
        }

        public int IndexOfGroup(IList<T> group)
        {
            lock (_groups)
            {
                return _groups.IndexOf(group);
            }
        }

        /// <summary>
        /// Adds a group. This will notify collection changed
        /// </summary>
        /// <param name="group">The group to add</param>
        public void AddGroup(IList<T> group)
        {
            lock (_groups)
            {
                _groups.Add(group);
                _version++;
            }

            NotifyCollectionChanged();
        }

        /// <summary>
        /// Removes a group. This will notify collection changed if the group existed.
        /// </summary>
        /// <param name="group">The group to remove.</param>
        public bool RemoveGroup(IList<T> group)
        {
            bool ret;
            lock (_groups)
            {
                ret = _groups.Remove(group);
                // The version rises even when the group was not present; the notification does
                // not.
                _version++;
            }
            if (ret)
            {
                NotifyCollectionChanged();
            }

            return ret;
        }

        #region Implement IList<T>

        public int IndexOf(T item)
        {
            lock (_groups)
            {
                // l is the flat offset of the current group; e.g. with groups [a,b] and [c,d,e], c
                // is found at 0 in the second group and returned as 2+0=2.
                int l = 0;
                foreach (var g in _groups)
                {
                    int i = g.IndexOf(item);
                    if (i >= 0)
                    {
                        return l + i;
                    }
                    l += g.Count;
                }
                return -1;
            }
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            lock (_groups)
            {
                return _groups.Any(r => r.Contains(item));
            }
        }

        public T this[int index]
        {
            get
            {
                lock (_groups)
                {
                    // Count takes the same lock again, which is allowed because Monitor locks are
                    // reentrant.
                    if (index < 0 || index >= Count)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }
                    int l = 0;
                    foreach (var g in _groups)
                    {
                        int c = g.Count;
                        // e.g. group sizes 2 and 3 with index 3: the first group gives i=3, out of
                        // range, so l becomes 2 and the second group returns g[1].
                        int i = index - l;
                        if (i >= 0 && i < c)
                        {
                            return g[i];
                        }
                        l += c;
                    }
                    throw new ArgumentOutOfRangeException("index");
                }
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public virtual bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The lock is held only while moving between groups and is released while a group's
            // items are yielded, so consumer code between items runs unlocked; locked tracks which
            // state the finally block must undo.
            Monitor.Enter(_groups);
            bool locked = true;
            try
            {
            int ver = _version;
            foreach (var g in _groups)
            {
                Monitor.Exit(_groups);
                locked = false;
                foreach (var t in g)
                {
                    // Only group-level changes move _version; edits inside a group's own list are
                    // not seen by this check.
                    if (ver != _version)
                    {
                        throw new InvalidOperationException("Collection modified");
                    }
                    yield return t;
                }
                // Re-locking before fetching the next group keeps the walk over the group list
                // itself under the lock.
                Monitor.Enter(_groups);
                locked = true;
            }
            }
            finally
            {
                // Abandoning enumeration mid-group disposes the iterator with the lock already
                // released, so the lock is exited only when it is held.
                if (locked)
                {
                    Monitor.Exit(_groups);
                }
            }
        }

        #endregion Implement IList<T>
        #region Implement IList

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            lock (_groups)
            {
                // Removes the groups only; the group lists themselves are left as they were.
                _groups.Clear();
                _version++;
            }

            NotifyCollectionChanged();
        }

        bool IList.Contains(object value)
        {
            // The cast throws when value is not a T.
            return Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            // Reported as read-only because item mutators throw; group changes go through the
            // group methods.
            get { return true; }
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion Implement IList
        #region Implement ICollection

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get {
                lock (_groups)
                {
                    // The sum of all group sizes, recomputed on every call under the lock.
                    return _groups.Sum(r => r.Count);
                }
            }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            get { return _groups; }
        }

        #endregion Implement ICollection
        #region Implement IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Implement IEnumerable
        #region Implement INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion Implement INotifyCollectionChanged
        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Implement INotifyPropertyChanged

        private void NotifyCollectionChanged()
        {
            var handler = CollectionChanged;
            if (handler != null)
            {
                // Reset is sent because group changes are not mapped to item-level add or remove
                // events.
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            var pHandler = PropertyChanged;
            if (pHandler != null)
            {
                // Count is the only property reported as changed.
                pHandler(this, new PropertyChangedEventArgs("Count"));
            }
        }
    }
}
