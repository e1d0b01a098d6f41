/*
 * An observable list of a design's sub-items for the UI. PageItems with exposed content come
 * first, kept sorted by page name, followed by the design's Images collection while it holds
 * images and then the Modbus model. The constructor fills the list and subscribes to the design's
 * page, image, property and encryption events, and the handlers keep the list in step with the
 * design. The _pages map records which HMIPage each listed item watches for Name changes, so a
 * renamed page is moved to its sorted place. Pages always stay ahead of other entries because
 * FindSortedPos never looks past the first non-page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using Jalvador.HMIComponents;
using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.PlugIns.HMIDesigner.Modbus;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class DesignUISubItemCollection : ObservableCollection<object>
    {
        DesignItem _design;

        /// <summary>
        /// Maps each listed PageItem to the HMIPage whose Name changes are being watched, so that
        /// handler can be detached when the item's Page is replaced.
        /// </summary>
        Dictionary<PageItem, HMIPage> _pages = new Dictionary<PageItem, HMIPage>();

        public DesignUISubItemCollection(DesignItem design)
        {
            if (design == null)
            {
                throw new ArgumentNullException("design");
            }

            _design = design;
            foreach (PageItem p in _design.Pages)
            {
                // Pages without exposed content are not listed.
                if (p.HasExposedContent)
                {
                    InsertSorted(p);
                }
            }

            System.Collections.Specialized.INotifyCollectionChanged col = design.Images;
            col.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnImageCollectionChanged);
            // The Images collection itself is a single entry, listed only while it holds images.
            if (design.Images.Count > 0)
            {
                Add(design.Images);
            }

            design.Pages.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnPageCollectionChanged);
            design.PropertyChanged += new PropertyChangedEventHandler(OnDesign_PropertyChanged);
            design.ItemEncrypted += OnDesignEncrypted;

            if (_design.ModbusModel != null)
            {
                Add(_design.ModbusModel);
            }
        }

        /// <summary>
        /// After encryption, pages that no longer expose content are dropped. The index advances
        /// only when nothing is removed, so the item that shifts into the slot is not skipped.
        /// </summary>
        void OnDesignEncrypted (object sender, EventArgs e)
        {
            int i = 0;
            while (i < Count)
            {
                if (this[i] is PageItem pi && !pi.HasExposedContent)
                { 
                    RemoveAt(i);
                    _pages.Remove(pi);
                }
                else
                    i++;
            }
        }

        /// <summary>
        /// Adds an item to the end of the collection.
        /// Keeps the Pages sorted.
        /// </summary>
        public new void Add(object item)
        {
            // This Add hides Collection.Add, so calls made through a base-type reference skip the
            // sorting.
            if (item is PageItem pi)
            {
                InsertSorted(pi);
            }
            else
            {
                base.Add(item);
            }
        }


        void InsertSorted(PageItem p)
        {
            int pos = FindSortedPos(p);

            Insert(pos, p);
            _pages[p] = p.Page;
            // Detaching before attaching means that inserting the same item again never subscribes
            // it twice.
            p.PropertyChanged -= OnPageNameChanged;
            p.PropertyChanged += OnPageNameChanged;
            if (p.Page != null)
            {
                p.Page.PropertyChanged -= OnPageNameChanged;
                p.Page.PropertyChanged += OnPageNameChanged;
            }
        }

        /// <summary>
        /// Calculates at which position a page item ashould be inserted to keep the ordering.
        /// </summary>
        int FindSortedPos(PageItem p)
        {  
            // Walks the leading run of PageItems and stops at the first one whose name sorts after
            // p's. If p is already listed, it counts itself. For example, with A and C listed,
            // inserting B returns 1.
            int pos = 0;
            foreach (var i in this)
            {
                if (!(i is PageItem)) break;
                // string.Compare is culture-sensitive and sorts a null page name before any
                // non-null name.
                if (!object.ReferenceEquals(i, p) && string.Compare(p.Page?.Name, (i as PageItem).Page?.Name) < 0) break;
                pos++;
            }

            return pos;
        }

        void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
            case NotifyCollectionChangedAction.Add:
                foreach (PageItem p in e.NewItems)
                {
                    if (p.HasExposedContent)
                    {
                        InsertSorted(p);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // Each old item is removed, whether it was listed or not.
                foreach (PageItem p in e.OldItems)
                {
                    Remove(p);
                    _pages.Remove(p);
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (PageItem p in e.OldItems)
                {
                    Remove(p);
                }
                foreach (PageItem p in e.NewItems)
                {
                    if (p.HasExposedContent)
                    {
                        InsertSorted(p);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Move:
                // Moves in the design are ignored because the list is ordered by name, not by the
                // design's order.
                break;
            case NotifyCollectionChangedAction.Reset:
                // A reset removes only page entries; the images and Modbus entries stay.
                int i = 0;
                while (i < Count)
                {
                    if (this[i] is PageItem)
                    {
                        RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                _pages.Clear();
                break;
            default:
                break;
            }
        }

        void OnImageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _design.SetContentModified();
            // Every image change marks the design modified. base.Add appends the collection after
            // the pages.
            if (_design.Images.Count == 0)
            {
                Remove(_design.Images);
            }
            else if (!Contains(_design.Images))
            {
                base.Add(_design.Images);
            }
        }
        
        void OnLibraryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _design.SetContentModified();
        }

        void OnPageNameChanged(object sender, PropertyChangedEventArgs e)
        {
            PageItem p = null;           // item corresponding to the changed object
            HMIPage hp = sender as HMIPage;       // page corresponding to old item
            // There are two kinds of sender. An HMIPage reports a Name change, which needs a
            // re-sort. A PageItem reports a new Page, which means the watched page must be swapped
            // before the re-sort.
            if (hp != null)
            {
                if (e.PropertyName != "Name")
                {
                    return;
                }
                // Finds the item by page instance with a linear search over the map.
                p = _pages.Keys.FirstOrDefault(x => x.Page == hp);
            }
            else
            {
                p = sender as PageItem;
                if (p == null || e.PropertyName != "Page")
                {
                    return;
                }

                if (_pages.TryGetValue(p, out hp) && hp != null)
                {
                    hp.PropertyChanged -= OnPageNameChanged;
                }
                _pages[p] = hp = p.Page;
                if (hp != null)
                {
                    hp.PropertyChanged -= OnPageNameChanged;
                    hp.PropertyChanged += OnPageNameChanged;
                }
            }

            if (p != null)
            {
                int oldPos = IndexOf(p);
                if (oldPos >= 0) // can have been removed from elsewhere in the meantime
                {
                    int newPos = FindSortedPos(p);
                    // A position found one past the item means it stays in place, since the position
                    // found counts the item itself.
                    if (newPos < oldPos || newPos - oldPos > 1)
                    {
                        if (newPos > oldPos)
                        {
                            // With A, B and C listed and B renamed to D, oldPos is 1 and
                            // FindSortedPos gives 3. That drops to 2 because the item's own slot
                            // is vacated, and Move(1, 2) gives A, C, D. Renaming B to A0 gives 2,
                            // which the check above treats as no move.
                            newPos--;
                        }
                        if (newPos != oldPos)
                        {
                            Move(oldPos, newPos);
                        }
                    }
                }
            }
        }

        void OnDesign_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_design.ModbusModel))
            {
                // ToList takes a snapshot so entries can be removed while the loop runs.
                foreach (object item in this.ToList())
                {
                    if (item is HmiModbusModelVM)
                    {
                        this.Remove(item);
                    }
                }
                if (_design.ModbusModel != null)
                {
                    // Add sends the model to base.Add, which places it after the pages.
                    Add(_design.ModbusModel);
                }
            }
        }
    }
}
