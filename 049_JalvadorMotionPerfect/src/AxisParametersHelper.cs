/*
 * Holds a ScrollViewer reference that can be bound or shared, raising a property-changed
 * notification through the base class whenever it is replaced.
 */
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    public class AxisParametersHelper : NotifyPropertyChangedBase
    {
        private ScrollViewer _scrollViewer;

        public ScrollViewer ScrollViewer
        {
            get => this._scrollViewer;
            set
            {
                this._scrollViewer = value;
                this.NotifyPropertyChanged(nameof (ScrollViewer));
            }
        }
    }
}
