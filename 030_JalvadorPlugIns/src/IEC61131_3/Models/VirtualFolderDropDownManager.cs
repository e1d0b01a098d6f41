/*
 * Decides whether a drag over a virtual folder is handled, based on the data types it was given. A
 * drag or drop goes to the container only when the dragged data yields a value for one of those
 * types. Otherwise drag-over shows no drop effect and the drop is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    class VirtualFolderDropDownManager : IFolderDropDownManager
    {
        private IECContainer _container;
        private List<Type> _types = new List<Type>();

        public VirtualFolderDropDownManager(IECContainer container, IEnumerable<Type> types)
        {
            _container = container;
            _types.AddRange(types);
        }

        public void DoDragOver(DragEventArgs e, VirtualFolder target)
        {
            // Types are tried in list order and the check stops at the first one whose data is not
            // null.
            if ((from t in _types where e.Data.GetData(t) != null select t).FirstOrDefault() != null)
            {
                _container.DoDragOver(e, target);
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        public void DoDrop(DragEventArgs e, VirtualFolder target)
        {
            if ((from t in _types where e.Data.GetData(t) != null select t).FirstOrDefault() != null)
            {
                _container.DoDrop(e, target);
            }
        }
    }
}
