/*
 * Helpers for moving through and recording the state of WPF tree views. FindTreeViewItem and
 * GetTreeViewItemParent climb from an element to the enclosing container. VisitChildren walks the
 * generated item containers depth-first under a callback that can prune or stop the walk.
 * KeepUIState uses that walk to record which items are expanded and which one is selected, and
 * restores them when the returned object is disposed.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

#endregion

namespace Jalvador.SharedLibrary
{
    public static class TreeViewHelper
    {
        #region Helpers

        /// <summary>
        /// Climbs visual parents for visuals and logical parents for content elements such as a Run
        /// inside a TextBlock. Returns the first TreeViewItem found, or null when the chain ends or
        /// reaches an element of neither kind.
        /// </summary>
        public static TreeViewItem FindTreeViewItem(DependencyObject fElement)
        {
            TreeViewItem tvi = null;

            while (fElement != null)
            {
                if (fElement is TreeViewItem item)
                {
                    tvi = item;
                    break;
                }

                if ((fElement is Visual) || (fElement is System.Windows.Media.Media3D.Visual3D))
                {
                    fElement = VisualTreeHelper.GetParent(fElement);
                }
                else
                {
                    if (fElement is not FrameworkContentElement fce)
                    {
                        break;
                    }

                    fElement = fce.Parent;
                }
            }

            return tvi;
        }

        /// <summary>
        /// Returns null when the nearest container above the item is the TreeView itself, that is,
        /// for a top-level item. The item must sit inside a TreeView.
        /// </summary>
        public static TreeViewItem GetTreeViewItemParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            while (parent is not TreeViewItem && parent is not TreeView)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }

        #endregion

        #region UIStateHolder
        /// <summary>
        /// Meant for a using block: state is captured now and applied again on Dispose.
        /// </summary>
        public static IDisposable KeepUIState(TreeView treeView, TreeViewItem treeViewItem)
        {
            return new UIStateHolder(treeView, treeViewItem);
        }

        class UIStateHolder : IDisposable
        {
            TreeView _treeView;
            TreeViewItem _treeViewItem;

            object _selectedItem;
            readonly IDictionary<object, bool> _expandedMap = new Dictionary<object, bool>();

            public UIStateHolder(TreeView treeView, TreeViewItem treeViewItem)
            {
                _treeView = treeView;
                _treeViewItem = treeViewItem;
                _selectedItem = treeView.SelectedItem;
                SaveState();
            }

            private void SaveState()
            {
                _selectedItem = _treeView.SelectedItem;
                _expandedMap.Clear();

                // Only generated containers are recorded, keyed by DataContext; a data item that
                // appears twice keeps the last state seen.
                VisitChildren(_treeViewItem, tvi =>
                {
                    _expandedMap[tvi.DataContext] = tvi.IsExpanded;
                    return VisitChildrenContinue.All;
                });
            }

            private void RestoreState()
            {
                try
                {
                    TreeViewItem? selectedTreeViewItem = null;

                    VisitChildren(_treeViewItem, tvi =>
                    {
                        // Look up the item's state in the map
                        if (_expandedMap.TryGetValue(tvi.DataContext, out bool expanded))
                        {
                            // Each matched entry is removed so it cannot be applied to a second
                            // container.
                            tvi.IsExpanded = expanded;
                            _expandedMap.Remove(tvi.DataContext);
                        }
                        else
                        {
                            // Groups are recreated, so match them by name
                            if (tvi.DataContext is CollectionViewGroup unexpandedCvg)
                            {
                                // A saved group named "A" gives its expanded state to a newly
                                // created group also named "A".
                                var expandedCvg = _expandedMap.Keys.OfType<CollectionViewGroup>().FirstOrDefault(cvg => cvg.Name == unexpandedCvg.Name);
                                if (expandedCvg != null)
                                {
                                    tvi.IsExpanded = _expandedMap[expandedCvg];
                                    _expandedMap.Remove(expandedCvg);
                                }
                            }
                        }

                        // If this was the previously selected item, select it again
                        if (_selectedItem == tvi.DataContext)
                        {
                            selectedTreeViewItem = tvi;
                        }

                        return VisitChildrenContinue.All;
                    });

                    if (selectedTreeViewItem != null)
                    {
                        // The item is scrolled into view before it is selected.
                        selectedTreeViewItem.BringIntoView();
                        selectedTreeViewItem.IsSelected = true;
                    }
                }
                catch (Exception ex)
                {
                    // Failures during restore are logged at debug level and swallowed, so they do
                    // not escape Dispose.
                    Logger.LogMessage(LogMessageType.Debug, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }

            public void Dispose()
            {
                RestoreState();
                // References are dropped after the restore, so the holder serves one restore only.
                _treeView = null;
                _treeViewItem = null;
                _expandedMap.Clear();
            }
        }

        public enum VisitChildrenContinue
        {
            All,          // visit children + siblings
            OnlySiblings, // visit siblings, skip children
            Stop          // stop visiting
        }

        /// <summary>
        /// Walks depth-first in pre-order over the containers from ItemContainerGenerator. Items
        /// whose container has not been generated are skipped along with their subtrees. The return
        /// value is the last callback or recursive result, so Stop travels up through every level
        /// and ends the whole walk.
        /// </summary>
        public static VisitChildrenContinue VisitChildren(TreeViewItem parent, Func<TreeViewItem, VisitChildrenContinue> action)
        {
            VisitChildrenContinue vc = VisitChildrenContinue.All;

            foreach (object child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem tvi)
                {
                    vc = action(tvi);
                    if (vc == VisitChildrenContinue.Stop)
                    {
                        break;
                    }

                    // visit children
                    if (vc != VisitChildrenContinue.OnlySiblings)
                    {
                        vc = VisitChildren(tvi, action);
                        if (vc == VisitChildrenContinue.Stop)
                        {
                            break;
                        }
                    }
                }
            }

            return vc;
        }
        #endregion
    }
}
