/*
 * Keeps the multi-selection state for a WPF TreeView whose root item is a MultiSelectTreeViewItem.
 * Each selection gesture reaches UpdateSelection with a SelectMode and becomes IsSelected changes
 * on item containers. Nodes are found by walking containers from Root with
 * TreeViewHelper.VisitChildren and comparing DataContext by reference. Two values persist between
 * calls: the last item passed in and a range anchor, which drives AddBetween. SelectedValues is
 * rebuilt on each read, and Dispose detaches the manager from the root and from generated
 * descendant items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Raises change notices for MultiSelectMode, SelectedValues and HasActiveMultiSelection
    /// through NotifyPropertyChangedBase, so bindings can follow the selection.
    /// </summary>
    public class TreeViewMultiSelectManager : NotifyPropertyChangedBase, IDisposable
    {
        private TreeView _treeView;
        private MultiSelectTreeViewItem _root;
        /// <summary>
        /// Data item from the latest UpdateSelection call in any mode; AddBetween falls back to it
        /// when no anchor is set.
        /// </summary>
        private object _lastSelectedItem;
        /// <summary>
        /// Anchor data item of a range. NotManaged and AddSingle clear it, AddBetween sets it on
        /// first use, and ResetSelection(true) sets it to the TreeView's SelectedItem.
        /// </summary>
        private object _startSelctionItem;
        private SelectMode _multiSelectMode;

        public TreeViewItem Root { get { return _root; } }

        /// <summary>
        /// The constructor hands itself to root.Manager, so the root item points back to this
        /// manager until Dispose calls DetachManager.
        /// </summary>
        public TreeViewMultiSelectManager(TreeView treeView, MultiSelectTreeViewItem root)
        {
            _treeView = treeView;
            _root = root;
            root.Manager = this;
        }

        /// <summary>
        /// Grows or shrinks the selection by one visible node from the container of
        /// currentSelectedItem. Moving onto an already selected neighbour unselects the current
        /// node and focuses the neighbour, so stepping back shrinks the run; otherwise the
        /// neighbour is selected. Returns false on null input or when no container matches.
        /// </summary>
        private bool ExtendSelection(object currentSelectedItem)
        {
            bool success = false;
            if (currentSelectedItem == null) return success;
            var currentNode = GetNodeByDataContext(currentSelectedItem);
            if (currentNode == null) return success;
            TreeViewItem nextNode = null;
            if (MultiSelectMode == SelectMode.AddPrevVisible)
            {
                nextNode = GetPrevToChangeSelection(currentNode);
            }
            else
            {
                nextNode = GetNextToChangeSelection(currentNode);
                // if this is the last vailable node, oq we should change oq and then return
                if (nextNode == null && IsLastVisibleItem(currentNode))
                    return true;
            }
            if (nextNode != null)
            {
                if (nextNode.IsSelected)
                {
                    ForceSetIsSelected(currentNode, false);
                    // now set the focus to the item selected.
                    nextNode.Focus();
                }
                else
                {
                    nextNode.IsSelected = true;
                }
                success = true;
            }
            else
            {
                // we got ourselves to the last node. if off we can't expand.
                // reset the selection, focus on this item and travers om.
                MultiSelectMode = SelectMode.NotManaged;
                // Reached for AddPrevVisible at a node with no TreeViewItem parent, or when no
                // following node exists for a node that is not the last visible one.
                ClearSelection();
                currentNode.Focus();
            }
            return success;
        }

        /// <summary>
        /// Walks from Root, returning All for expanded items and OnlySiblings for the rest, and
        /// keeps the container visited last; the item counts as last visible only if it is that
        /// container.
        /// </summary>
        private bool IsLastVisibleItem(TreeViewItem item)
        {
            TreeViewItem lastItem = null;

            TreeViewHelper.VisitChildren(Root, tvi =>
            {
                lastItem = tvi;
                if (tvi.IsExpanded)
                    return TreeViewHelper.VisitChildrenContinue.All;
                else
                    return TreeViewHelper.VisitChildrenContinue.OnlySiblings;
            });

            return lastItem == item;
        }

        /// <summary>
        /// Returns the node above currentNode: the parent when it is the first child, otherwise the
        /// previous sibling or its deepest last descendant. Returns null when there is no
        /// TreeViewItem parent, when IndexOf gives -1, or when a container is not generated.
        /// </summary>
        private TreeViewItem GetPrevToChangeSelection(TreeViewItem currentNode)
        {
            TreeViewItem parent = TreeViewHelper.GetTreeViewItemParent(currentNode);

            if (parent == null) return null;
            TreeViewItem res = null;
            var index = parent.Items.IndexOf(currentNode.DataContext);
            if (index == 0)
            {
                res = parent;
            }
            else if (index > 0)
            {
                res = parent.ItemContainerGenerator.ContainerFromIndex(index - 1) as TreeViewItem;
                // If the previous sibling is expanded, the step goes down through last child
                // containers to the deepest visible one.
                while (res != null && res.IsExpanded && res.Items.Count > 0)
                {
                    // Example: previous sibling P is expanded with children X and Y, and Y is
                    // expanded with Y1 and Y2, so the result is Y2.
                    res = res.ItemContainerGenerator.ContainerFromIndex(res.Items.Count - 1) as TreeViewItem;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the first child of an expanded node that has items. Otherwise it climbs the
        /// ancestors and, at each one, looks for the item visited right after currentNode. At
        /// currentNode the lambda returns OnlySiblings, so its own children are not taken as the
        /// next item.
        /// </summary>
        private TreeViewItem GetNextToChangeSelection(TreeViewItem currentNode)
        {
            // Check if has children
            if (currentNode.IsExpanded && currentNode.Items.Count > 0)
            {
                return currentNode.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            }

            TreeViewItem directionSubling = null;

            for (TreeViewItem parent = TreeViewHelper.GetTreeViewItemParent(currentNode); parent != null; parent = TreeViewHelper.GetTreeViewItemParent(parent))
            {
                bool selectNext = false;
                TreeViewHelper.VisitChildren(parent, tvi =>
                {
                    if (selectNext)
                    {
                        directionSubling = tvi;
                        return TreeViewHelper.VisitChildrenContinue.Stop;
                    }
                    selectNext = currentNode == tvi;
                    return selectNext ? TreeViewHelper.VisitChildrenContinue.OnlySiblings : TreeViewHelper.VisitChildrenContinue.All;
                });
                // Climbing stops at the nearest ancestor that yields a following item; a null
                // result means none did.
                if (directionSubling != null) break;
            }

            return directionSubling;
        }

        public void SetMultiSelectMode(SelectMode mode)
        {
            MultiSelectMode = mode;
        }

        public bool HasActiveMultiSelection
        {
            get
            {
                // A single selected item does not count; only two or more data items make this
                // true.
                return SelectedValues.Count > 1;
            }
        }

        /// <summary>
        /// Sets the mode first, applies it, records newSelectedItem as the last item and raises
        /// notices for SelectedValues and HasActiveMultiSelection. The result says whether the
        /// gesture was handled: NotManaged and unlisted modes return false, and AddBetween returns
        /// true.
        /// </summary>
        public bool UpdateSelection(SelectMode mode, object newSelectedItem)
        {
            bool handled = false;
            MultiSelectMode = mode;
            if (mode == SelectMode.NotManaged)
            {
                _startSelctionItem = null;
                // Marks the container of newSelectedItem as selected, which makes it the
                // TreeView's SelectedItem. ResetSelection(true) then unselects every other item.
                TreeViewHelper.VisitChildren(Root, item =>
                {
                    if (item.DataContext == newSelectedItem)
                    {
                        item.IsSelected = true;
                        return TreeViewHelper.VisitChildrenContinue.Stop;
                    }
                    return TreeViewHelper.VisitChildrenContinue.All;
                });
                ResetSelection(true);
            }
            else if (mode == SelectMode.AddSingle)
            {
                var newNode = GetNodeByDataContext(newSelectedItem);
                _startSelctionItem = null;
                if (newNode != null)
                {
                    // Toggles the item, so a selected item is unselected and an unselected one is
                    // selected. If no container is found, the selection resets to the tree's
                    // single item and handled stays false.
                    ForceSetIsSelected(newNode, !newNode.IsSelected);
                    handled = true;
                }
                else
                {
                    ResetSelection(true);
                }
            }
            else if (mode == SelectMode.AddBetween)
            {
                // if was't noy managed befor insert a start item
                object startItem = _startSelctionItem ?? _lastSelectedItem;
                // The range is rebuilt from scratch on each call, so moving the end back toward
                // the anchor shrinks it.
                if (startItem != null)
                {
                    ClearSelection();
                    SelectRenge(startItem, newSelectedItem);
                    // An existing anchor is kept. Only the first AddBetween after the anchor was
                    // cleared fixes it to the previous item, so later calls measure from the same
                    // start.
                    _startSelctionItem = _startSelctionItem ?? startItem;
                }
                else
                {
                    // just select
                    var newNode = GetNodeByDataContext(newSelectedItem);
                    if (newNode != null)
                    {
                        newNode.IsSelected = true;
                    }
                }
                handled = true;
            }
            else if (mode == SelectMode.AddNextVisible || mode == SelectMode.AddPrevVisible)
            {
                // The result of ExtendSelection becomes the result of this call.
                handled = ExtendSelection(newSelectedItem);
            }
            _lastSelectedItem = newSelectedItem;
            NotifyPropertyChanged(nameof(SelectedValues));
            NotifyPropertyChanged(nameof(HasActiveMultiSelection));
            return handled;
        }

        /// <summary>
        /// Returns the first visited container whose DataContext is the same reference as
        /// dataContext, or null if none matches.
        /// </summary>
        private TreeViewItem GetNodeByDataContext(object dataContext)
        {
            TreeViewItem result = null;
            TreeViewHelper.VisitChildren(Root, tvi =>
            {
                if (tvi.DataContext == dataContext)
                {
                    result = tvi;
                    return TreeViewHelper.VisitChildrenContinue.Stop;
                }
                return TreeViewHelper.VisitChildrenContinue.All;
            });
            return result;
        }

        /// <summary>
        /// Selects the visible items between from and to in either order. It first finds whichever
        /// end is visited first, then runs SelectVisibleChildren on that node's parent and on each
        /// higher ancestor in turn until the other end is reached. Each pass starts selecting when
        /// the walk reaches the start item, so climbing a level searches the rest of a larger
        /// subtree.
        /// </summary>
        private void SelectRenge(object from, object to)
        {
            TreeViewItem selectedFromItem = null;
            TreeViewHelper.VisitChildren(Root, tvi =>
            {
                if (tvi.DataContext == from || tvi.DataContext == to)
                {
                    selectedFromItem = tvi;
                    return TreeViewHelper.VisitChildrenContinue.Stop;
                }
                return TreeViewHelper.VisitChildrenContinue.All;
            });

            if (selectedFromItem == null)
                return;

            object fromValue = selectedFromItem.DataContext;
            // If from and to are the same item, both ends equal it and only that item is selected.
            object stopValue = (fromValue == from ? to : from);

            // walk oup the tree and select all belo our active parent tree
            TreeViewItem parent = TreeViewHelper.GetTreeViewItemParent(selectedFromItem);
            while (parent != null)
            {
                if (SelectVisibleChildren(parent, fromValue, stopValue))
                {
                    // Your children found your stop item, abort;
                    return;
                }
                selectedFromItem = parent;
                parent = TreeViewHelper.GetTreeViewItemParent(selectedFromItem);
            }
        }

        /// <summary>
        /// Returns true once stopAt has been selected; after that, every further visit returns
        /// Stop.
        /// </summary>
        private static bool SelectVisibleChildren(TreeViewItem parent, object startFrom, object stopAt)
        {
            bool stopItemFound = false;
            // A null startFrom selects from the first child on. A collapsed item always skips
            // its subtree, so hidden items are never picked up.
            bool startSelection = startFrom == null;
            TreeViewHelper.VisitChildren(parent, tvi =>
            {
                var res = TreeViewHelper.VisitChildrenContinue.All;
                if (!stopItemFound)
                {
                    // Items before startFrom are passed over unchanged; from startFrom on, each
                    // visited item is selected.
                    if (!startSelection)
                        startSelection = tvi.DataContext == startFrom;
                    if (startSelection)
                    {
                        tvi.IsSelected = true;
                        if (tvi.DataContext == stopAt)
                        {
                            stopItemFound = true;
                            res = TreeViewHelper.VisitChildrenContinue.Stop;
                        }
                    }
                    if (!stopItemFound && !tvi.IsExpanded)
                    {
                        res = TreeViewHelper.VisitChildrenContinue.OnlySiblings;
                    }
                }
                else
                {
                    res = TreeViewHelper.VisitChildrenContinue.Stop;
                }
                return res;
            });
            return stopItemFound;
        }

        /// <summary>
        /// Holds the item whose IsSelected is being set through ForceSetIsSelected, and null at
        /// other times; it is readable within the same assembly.
        /// </summary>
        internal object ObjectInInternalOperation { get; private set; }

        /// <summary>
        /// Unselects every visited item through ForceSetIsSelected. It raises no notices and leaves
        /// the mode and anchor as they are.
        /// </summary>
        private void ClearSelection()
        {
            TreeViewHelper.VisitChildren(Root, tvi =>
            {
                ForceSetIsSelected(tvi, false);
                return TreeViewHelper.VisitChildrenContinue.All;
            });
        }

        public void ResetSelection(bool keepSelectedValue)
        {
            // SelectedItem is read before any item is unselected, since unselecting the TreeView's
            // selected container changes it. With keepSelectedValue true, that item stays selected
            // and becomes the anchor; with false, the anchor is left as it was.
            var selectedItem = _treeView.SelectedItem;
            MultiSelectMode = SelectMode.NotManaged;

            TreeViewHelper.VisitChildren(Root, tvi =>
            {
                if (!keepSelectedValue || tvi.DataContext != selectedItem)
                {
                    tvi.IsSelected = false;
                }
                return TreeViewHelper.VisitChildrenContinue.All;
            });
            NotifyPropertyChanged(nameof(SelectedValues));
            NotifyPropertyChanged(nameof(HasActiveMultiSelection));
            if (keepSelectedValue)
            {
                _startSelctionItem = selectedItem;
            }
        }

        private void ForceSetIsSelected(TreeViewItem item, bool value)
        {
            try
            {
                // The try/finally clears ObjectInInternalOperation even when the IsSelected change
                // throws, so it stays set only for the span of the assignment.
                this.ObjectInInternalOperation = item;
                item.IsSelected = value;
            }
            finally
            {
                this.ObjectInInternalOperation = null;
            }
        }

        public SelectMode MultiSelectMode
        {
            get { return _multiSelectMode; }
            private set
            {
                // The notice is raised only when the value really changes.
                if (_multiSelectMode != value)
                {
                    _multiSelectMode = value;
                    NotifyPropertyChanged(nameof(MultiSelectMode));
                }
            }
        }

        public IReadOnlyCollection<object> SelectedValues
        {
            get
            {
                // A new list is built on every read from visited items that are selected and have
                // a non-null DataContext, in walk order; it is a snapshot, not a live view.
                var result = new List<object>();

                TreeViewHelper.VisitChildren(Root, tvi =>
                {
                    if (tvi.DataContext != null && tvi.IsSelected)
                    {
                        result.Add(tvi.DataContext);
                    }
                    return TreeViewHelper.VisitChildrenContinue.All;
                });

                return result;
            }
        }

        /// <summary>
        /// Drops the TreeView and root references first, then detaches the root and, when its
        /// containers are generated, walks its items with DetachManger. A second call finds _root
        /// null and only clears _treeView again.
        /// </summary>
        public void Dispose()
        {
            _treeView = null;
            
            var root = _root;
            _root = null;

            if (root != null)
            {
                // disconect manager from item so the item will not have meneger refference.
                // The item refference the manger can cause a memory leak because the manager has is own refferences
                // to the TreeViewItem and therfore can not be ge
                root.DetachManager();

                // If the container are generated run a visitor in order to dispose all the reffernces in the TreeViewItems
                if (root.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    TreeViewHelper.VisitChildren(root, DetachManger);
                }

                root = null;
            }
        }

        /// <summary>
        /// Detaches only MultiSelectTreeViewItem containers whose own child containers are
        /// generated, and lets the walk enter them. A null item or any other item returns
        /// OnlySiblings.
        /// </summary>
        private static TreeViewHelper.VisitChildrenContinue DetachManger(TreeViewItem item)
        {
            if (item?.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                MultiSelectTreeViewItem multiItem = item as MultiSelectTreeViewItem;
                if (multiItem != null)
                {
                    multiItem.DetachManager();
                    return TreeViewHelper.VisitChildrenContinue.All;
                }
            }

            return TreeViewHelper.VisitChildrenContinue.OnlySiblings;
        }
    }
}
