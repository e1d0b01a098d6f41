/*
 * Sets an items control's source to a fixed placeholder collection whenever the real collection is
 * null or empty, so the control shows the placeholder entries instead of nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    class ContextMenuEmptySourceHelper
    {
        IEnumerable _emptyCollection;
        public ContextMenuEmptySourceHelper(IEnumerable emptyCollection)
        {
            _emptyCollection = emptyCollection;
        }

        public void SetItemsSource<T>(ItemsControl ctrl, IEnumerable<T> collection)
        {
            // Count() enumerates the whole sequence just to test for emptiness.
            ctrl.ItemsSource = (collection == null || collection.Count() == 0) ? _emptyCollection : collection;
        }
    }
}
