/*
 * Keeps a tree of tri-state selectable items consistent in both directions. Setting a parent's
 * IsSelected pushes the value down to every child. Each child's PropertyChanged event, subscribed
 * when the child is added, pulls a recomputed value back up into its parent. Two flags stop this
 * from looping: one keeps a parent from pushing down while it is being updated from a child, and
 * one makes it ignore the events raised by its own push. Marking an item unavailable sets its
 * selection to false and blocks later changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    public abstract class ItemSelectionBase<T> : NotifyPropertyChangedBase, IDisposable
        where T : ItemSelectionBase<T>
    {
        /// <summary>
        /// True only while RefreshIsSelected runs, so a value derived from the children is not
        /// pushed back down to them.
        /// </summary>
        private bool _skipChildrenUpdate;
        /// <summary>
        /// True only while SetChildSelection runs, so ChildPropertyChange drops the IsSelected
        /// events that this parent's own push raises.
        /// </summary>
        private bool _ignoreChildNotifications;
        private bool? _isSelected;
        private bool _availableForSelection;
        private ResourceKey _iconKey;

        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Changes are ignored when the value is unchanged or the item is unavailable, so
                // an unavailable item keeps the false set by AvailableForSelection.
                if (_isSelected != value && AvailableForSelection)
                {
                    _isSelected = value;

                    if (!_skipChildrenUpdate)
                    {
                        /* update children to match state, unless we are
                           processing a message that one of the children has changed. */
                        SetChildSelection(IsSelected);

                        /* If any of the children do not match their parent then
                           set the parent state to unknown (indeterminate in a checkbox) */
                        var anyMismatch = Children.Any(item => item.IsSelected.HasValue == false ||
                                                               item.IsSelected != _isSelected);
                        // Example: setting true on a parent with an unavailable child leaves that
                        // child false, so the parent ends up null. With no children, Any is false
                        // and the value stays as set.
                        if (anyMismatch)
                        {
                            _isSelected = null;
                        }
                    }

                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public ResourceKey IconKey
        {
            get { return _iconKey; }
            set
            {
                // Compares references, so a distinct key object that would compare equal still
                // raises a notification.
                if ((object)_iconKey != (object)value)
                {
                    _iconKey = value;
                    NotifyPropertyChanged(nameof(IconKey));
                }
            }
        }

        protected ItemSelectionBase()
        {
        }

        public void AddChild(ItemSelectionBase<T> child)
        {
            Children.Add(child);

            // Only unavailability is passed down; an unavailable child added to an available
            // parent stays unavailable.
            if (!AvailableForSelection)
            {
                child.AvailableForSelection = AvailableForSelection;
            }
            ChildNotificationSetup(child);
        }

        public void AddChildAfter(ItemSelectionBase<T> prevSibling, ItemSelectionBase<T> child)
        {
            // IndexOf returns -1 when prevSibling is not a child, so the new child is then
            // inserted at the front.
            var lastIndex = Children.IndexOf(prevSibling);
            Children.Insert(lastIndex + 1, child);

            if (!AvailableForSelection)
            {
                child.AvailableForSelection = AvailableForSelection;
            }
            ChildNotificationSetup(child);
        }

        private void ChildNotificationSetup(ItemSelectionBase<T> child)
        {
            child.PropertyChanged += ChildPropertyChange;
            // The subscription lets later child changes reach this parent, and the refresh folds
            // in the new child's current state. Example: adding a false child to an available
            // parent whose children are all true makes the parent null.
            RefreshIsSelected(child.IsSelected);
        }

        public void AddChildren(IEnumerable<ItemSelectionBase<T>> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        private void SetChildSelection(bool? newValue)
        {
            try
            {
                // Set before the loop and reset in finally, so an exception from a child's setter
                // cannot leave child notifications muted.
                _ignoreChildNotifications = true;
                foreach (var item in Children)
                {
                    item.IsSelected = newValue;
                }
            }
            finally
            {
                _ignoreChildNotifications = false;
            }
        }

        #region AvailableForSelection

        public bool AvailableForSelection
        {
            get { return _availableForSelection; }
            set
            {
                if (_availableForSelection != value)
                {
                    _availableForSelection = value;
                    NotifyPropertyChanged(nameof(AvailableForSelection));
                }

                // If we're not available for selection disable everything.
                if (!_availableForSelection)
                {
                    // Written to the field directly, bypassing the setter, so children are left
                    // unchanged. The notification fires on every false assignment, even when
                    // nothing changed.
                    _isSelected = false;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        #endregion


        /// <summary>
        /// Respond to child node changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // avoid unnecessary updates
            if (_ignoreChildNotifications && e.PropertyName == nameof(IsSelected))
            {
                // Suppressed events also skip OnChildPropertyChanged, so derived classes do not
                // see child changes caused by this parent's own push.
                return;
            }

            if (e.PropertyName == "IsSelected")
            {
                // child value has changed.
                RefreshIsSelected((sender as ItemSelectionBase<T>).IsSelected);
            }

            // allow derived class to monitor changes
            OnChildPropertyChanged(sender, e);
        }

        /// <summary>
        /// Use this callback when you need to listen for changes in derived classes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        { }

        private void RefreshIsSelected(bool? childIsSelected)
        {
            try
            {
                
                // ignore child updates
                _skipChildrenUpdate = true;
                if (childIsSelected.HasValue)
                {
                    // if any child doesn't match the incoming value
                    // flag isSelected as null.
                    if (Children.Any(item => item.IsSelected.HasValue == false || item.IsSelected.Value != childIsSelected.Value))
                    {
                        IsSelected = null;
                    }
                    else
                    {
                        IsSelected = childIsSelected;
                    }
                }
                else
                {
                    // An indeterminate child makes an available parent indeterminate too.
                    IsSelected = null;
                }
                
            }
            finally
            {
                _skipChildrenUpdate = false;
            }
        }
        public ObservableCollection<ItemSelectionBase<T>> Children { get; } = new ObservableCollection<ItemSelectionBase<T>>();
        /// <summary>
        /// Static fields belong to each closed generic type, so these keys are read once per
        /// ItemSelectionBase&lt;T&gt; instantiation.
        /// </summary>
        protected static readonly ResourceKey Axis16 = IconSet.ServoMotor16;
        protected static readonly ResourceKey AxisWarning16 = IconSet.AxisWarning16;
        protected static readonly ResourceKey Warning16 = IconSet.Warning_16;
        protected static readonly ResourceKey ServoDrive16 = IconSet.ServoDrive_16;

        /// <summary>
        /// Title of the item.
        /// </summary>
        public virtual string Title { get; protected set; }

        /// <summary>
        /// Description of the item.
        /// </summary>
        public virtual string Description { get; protected set; }

        public virtual void Dispose()
        {
            foreach (var child in Children)
            {
                // Unsubscribes before disposing, so disposed children no longer call back into
                // this parent. Because Dispose is virtual and each child runs its own, disposal
                // recurses through the whole subtree.
                child.PropertyChanged -= ChildPropertyChange;
                child.Dispose();
            }
        }
    }
}
