/*
 * Abstract base for the bars that place an insert button next to a DataGrid. Setting the DataGrid
 * dependency property moves the grid's LayoutUpdated, PreviewMouseMove and MouseLeave
 * subscriptions from the old grid to the new one, then calls OnTargetChanged. ProximityDistance
 * and VoidHash are the shared threshold and no-item marker that subclasses use in their hit logic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.DataGridTools
{
    public abstract class InsertItemControlBar : UserControl
    {
        /// <summary>
        /// Near and Far mean within ProximityDistance of an item's leading or trailing edge, Mid is
        /// anywhere else on the item, and None means no item was hit.
        /// </summary>
        public enum Area { None, Near, Mid, Far }

        #region FIELDS

        /// <summary>
        /// The bar's own hash code, used by subclasses as the hash that means no item was hit.
        /// </summary>
        public readonly int VoidHash;

        public static readonly DependencyProperty DataGridProperty =
            DependencyProperty.Register("DataGrid", typeof(DataGrid), typeof(InsertItemControlBar), new PropertyMetadata(null, OnTarget_Changed));
        public DataGrid DataGrid
        {
            get { return (DataGrid)GetValue(DataGridProperty); }
            set { SetValue(DataGridProperty, value); }
        }
        protected abstract void OnDG_LayoutUpdated(object sender, EventArgs e);
        protected abstract void OnTargetChanged(DataGrid oldValue, DataGrid newValue);
        protected abstract void On_dg_PreviewMouseMove(object sender, MouseEventArgs e);
        protected abstract void On_dg_MouseLeave(object sender, MouseEventArgs e);
        public abstract void SetInsertBtnPosFromScreenPoint(Point screenPos);

        /// <summary>
        /// Old handlers are removed before new ones are added, so the bar never reacts to a grid it
        /// no longer targets; the subclass is told after the wiring.
        /// </summary>
        static void OnTarget_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (InsertItemControlBar)d;
            var oldDg = e.OldValue as DataGrid;
            if (oldDg != null)
            {
                oldDg.LayoutUpdated -= c.OnDG_LayoutUpdated;
                oldDg.PreviewMouseMove -= c.On_dg_PreviewMouseMove;
                oldDg.MouseLeave -= c.On_dg_MouseLeave;
            }
            var dg = e.NewValue as DataGrid;
            if (dg != null)
            {
                dg.LayoutUpdated += c.OnDG_LayoutUpdated;
                dg.PreviewMouseMove += c.On_dg_PreviewMouseMove;
                dg.MouseLeave += c.On_dg_MouseLeave;
            }
            c.OnTargetChanged(oldDg, dg);
        }

        public DataTemplate InsertButtonTemplate
        {
            get { return (DataTemplate)GetValue(InsertButtonTemplateProperty); }
            set { SetValue(InsertButtonTemplateProperty, value); }
        }
        public static readonly DependencyProperty InsertButtonTemplateProperty =
            DependencyProperty.Register("InsertButtonTemplate", typeof(DataTemplate), typeof(InsertItemControlBar), new PropertyMetadata(null));


        /// <summary>
        /// Distance, in WPF units, within which a point counts as near an item edge, and how far
        /// outside the grid a point may be before it is ignored. Defaults to 16.
        /// </summary>
        public double ProximityDistance
        {
            get { return (double)GetValue(ProximityDistanceProperty); }
            set { SetValue(ProximityDistanceProperty, value); }
        }
        public static readonly DependencyProperty ProximityDistanceProperty =
            DependencyProperty.Register("ProximityDistance", typeof(double), typeof(InsertItemControlBar), new PropertyMetadata(16d));

        #endregion FIELDS

        #region CONSTRUCTORS

        public InsertItemControlBar()
        {
            // Set here because the field is readonly.
            this.VoidHash = this.GetHashCode();
        }


        #endregion CONSTRUCTORS
    }
}
