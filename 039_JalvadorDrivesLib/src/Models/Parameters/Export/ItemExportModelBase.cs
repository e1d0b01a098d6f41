/*
 * Base for selectable export items. It adds an IsExpanded flag that notifies only when the value
 * actually changes.
 */
using System;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    public abstract class ItemExportModelBase : ItemSelectionBase<ItemExportModelBase>
    {
        private Boolean _isExpanded;
        public Boolean IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }
    }
}
