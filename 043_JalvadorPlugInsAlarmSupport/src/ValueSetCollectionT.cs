using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.PlugIns.AlarmSupport
{
    using BaseLib;
    using SharedLibrary;
    using Views.ViewModels;


    /// <summary>
    /// Provides a collection of <see cref="ValueSetBase"/> derived instances bound to the owner <see cref="AlarmsItemData"/>.
    /// In addition to the <see cref="ObservableCollectionEx{T}"/> functionality it maintains the IsModified state for its owning items.
    /// It also takes care of validation errors for its items and notifies the user in the main UI.
    /// </summary>
    /// <typeparam name="T">The type of the value set items the collection contains</typeparam>
    public class ValueSetCollectionT<T> : ObservableCollectionEx<T> where T : ValueSetBase
    {
        #region Construction

        public AlarmsItemData Owner { get; private set; }


        /// <summary>
        /// Collection instances cannot be created without owner
        /// </summary>
        public ValueSetCollectionT(AlarmsItemData owner)
        {
            Owner = owner;
        }

        #endregion


        #region Collection Overrides

        /// <summary>
        /// Keeps track of the Alarms error state
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnCollectionChanging(NotifyCollectionChangingEventArgs e)
        {
            // Blocks reentrancy, so handlers cannot change the collection while error registration
            // and subscription are going on.
            using (BlockReentrancy())
            {
                // Any add or remove marks the owner as modified, even when no items are affected.
                Owner.IsModified = true;

                switch (e.Action)
                {
                    case NotifyCollectionChangingAction.Add:
                        for (int i = 0; i < e.Count; ++i)
                        {
                            var valueSet = (this[e.StartIndex + i] as ValueSetBase);
                            // Unsubscribing before subscribing makes sure an item that is added
                            // again gets exactly one handler.
                            valueSet.PropertyChanged -= OnItem_PropertyChanged;
                            valueSet.PropertyChanged += OnItem_PropertyChanged;
                            // The cast yields null unless T is exactly ValueSetBase, since generic
                            // classes are not covariant.
                            valueSet.ContainerCollection = this as ValueSetCollectionT<ValueSetBase>;
                            // Errors are keyed by hash code, so an item that already has errors
                            // counts toward the owner's total as soon as it is added.
                            if (valueSet.HasValueError)
                                Owner.RegisterAlarmError(valueSet.GetHashCode());
                        }
                        break;

                    case NotifyCollectionChangingAction.Remove:
                        for (int i = 0; i < e.Count; ++i)
                        {
                            var valueSet = (this[e.StartIndex + i] as ValueSetBase);
                            valueSet.PropertyChanged -= OnItem_PropertyChanged;
                            valueSet.ContainerCollection = null;
                            if (valueSet.HasValueError)
                                Owner.UnregisterAlarmError(valueSet.GetHashCode());
                        }
                        break;
                }
                // Calls the base only after bookkeeping, so listeners to the base event see error
                // state that is already up to date.
                base.OnCollectionChanging(e);
            }
        }


        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);

            // Values in each item of the cross collection are kept in the same order as the items
            // of this collection; a null CrossCollection throws here.
            foreach (T item in CrossCollection)
            {
                (item as ValueSetBase).MoveValue(oldIndex, newIndex);
            }
        }

        public ValueSetCollectionT<T> CrossCollection { get; set; }

        #endregion


        #region Member functions

        public int IndexOf(string valueSetName)
        {
            for (int i = 0; i < Count; i++)
            {
                // Ordinal, case-sensitive match; gives the first match, or -1 when none is found.
                if (this[i].Name.RawValue == valueSetName)
                    return i;
            }
            return -1;
        }

        public int IndexOf(Func<ValueSetBase, bool> match)
        {
            for (int i = 0; i < Count; i++)
            {
                if (match(this[i]))
                    return i;
            }
            return -1;
        }
        #endregion

        private void OnItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only flips of HasValueError matter; the item's other property changes are ignored
            // here.
            if (sender is ValueSetBase valueSet && e.PropertyName == "HasValueError")
            {
                if (valueSet.HasValueError)
                    Owner.RegisterAlarmError(valueSet.GetHashCode());
                else
                    Owner.UnregisterAlarmError(valueSet.GetHashCode());
            }
        }
    }
}
