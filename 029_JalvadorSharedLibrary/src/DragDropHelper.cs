/*
 * Tracks a pending drag from mouse-down until the pointer moves past the system drag threshold
 * with the left button held. It then starts the drag either through one view-model source or by
 * merging data from several data sources into one data object. The mouse-down overloads reset the
 * state and record the start point relative to the window holding the wrapped element, and
 * mouse-up discards it. Drag-over and drop go to the sender's DataContext, or to that item's
 * parent when it is a sub item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public class DragDropHelper
    {
        /// <summary>
        /// Measured in the same window coordinates that OnMouseMove uses, so the difference between
        /// them is a real distance.
        /// </summary>
        private Point _dragStartPoint;
        private IDragDropSource _dragComponent;
        private readonly DependencyObject _object;
        /// <summary>
        /// Each mouse-down clears both this list and _dragComponent, so a press leaves at most one
        /// kind of pending drag.
        /// </summary>
        private readonly List<IDragDropDataSource> _dragDropDataSources = new List<IDragDropDataSource>();

        public DragDropHelper(DependencyObject obj)
        {
            _object = obj;
        }

        private void ClearDragDropInfo()
        {
            _dragComponent = null;
            _dragDropDataSources.Clear();
        }

        public void OnMouseDown(IDragDropSource source, MouseEventArgs e)
        {
            if (source == null)
                return;
            ClearDragDropInfo();
            _dragComponent = source;
            _dragStartPoint = e.GetPosition(_object != null ? Window.GetWindow(_object) : null);
        }

        public void OnMouseDown(FrameworkElement source, MouseEventArgs e)
        {
            if (source == null)
                return;
            // Clearing first means a press on an element whose DataContext is not a drag source
            // cancels any earlier pending drag.
            ClearDragDropInfo();
            if (source.DataContext is IDragDropSource viewModel)
                OnMouseDown(viewModel, e);
        }

        public void OnMouseDown(IEnumerable<IDragDropDataSource> sources, MouseEventArgs e)
        {
            if (sources == null)
                return;
            ClearDragDropInfo();
            _dragDropDataSources.AddRange(sources);
            // An empty sequence leaves nothing pending, so OnMouseMove ignores later moves.
            if (_dragDropDataSources.Count <= 0)
                return;
            _dragStartPoint = e.GetPosition(_object != null ? Window.GetWindow(_object) : null);
        }

        public void OnMouseUp(FrameworkElement source, MouseEventArgs e)
        {
            ClearDragDropInfo();
        }

        public void OnMouseMove(FrameworkElement source, MouseEventArgs e)
        {
            if (source == null || _dragComponent == null && _dragDropDataSources.Count == 0)
                return;
            Point position = e.GetPosition(_object != null ? Window.GetWindow(_object) : null);
            Vector vector = _dragStartPoint - position;
            // The drag starts when either axis exceeds its threshold: with thresholds of 4, a move
            // of (3, 5) starts one and (3, 3) does not.
            if (e.LeftButton != MouseButtonState.Pressed || Math.Abs(vector.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(vector.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;
            e.Handled = true;
            if (_dragComponent != null)
            {
                IDragDropSource dragComponent = _dragComponent;
                // State is cleared before the drag begins so that later moves do not start a
                // second drag from the same press.
                ClearDragDropInfo();
                dragComponent.DoDragDrop(_object);
            }
            else
            {
                if (_dragDropDataSources.Count <= 0)
                    return;
                DragDropDataObject data = new DragDropDataObject();
                DragDropEffects allowedEffects = DragDropEffects.None;
                // Effects from every source are combined: one returning Copy and another returning
                // Move give Copy | Move.
                foreach (IDragDropDataSource dragDropDataSource in _dragDropDataSources)
                    allowedEffects |= dragDropDataSource.FillDragData(data);
                ClearDragDropInfo();
                DragDrop.DoDragDrop(source, data, allowedEffects);
            }
        }

        public static void DoDragDropText(DependencyObject source, string text, string format)
        {
            DataObject data = new DataObject();
            DragDropHelper.AddDragDropText(data, text, format);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }

        public static void AddDragDropText(IDataObject dataObject, string text, string format)
        {
            // Text formats are stored as a string. Any other format gets a null-terminated ASCII
            // byte stream, where Encoding.ASCII turns non-ASCII characters into '?'.
            if (format == DataFormats.Text || format == DataFormats.UnicodeText)
            {
                dataObject.SetData(format, text);
            }
            else
            {
                MemoryStream data = new MemoryStream(Encoding.ASCII.GetBytes(text + "\0"), false);
                dataObject.SetData(format, data);
            }
        }
        public void OnDragOver(FrameworkElement sender, DragEventArgs e)
        {
            // Defaults to None, so the drop is refused unless a target sets its own effects.
            e.Effects = DragDropEffects.None;
            if (sender == null)
                return;
            var viewmodel = sender.DataContext;
            if (viewmodel is IDragDropTarget target)
            {
                target.DoDragOver(e);
                return;
            }
            // A sub item with no target of its own hands the event to its parent when that parent
            // is a target.
            if (viewmodel is ISubItemBase subItemBase && subItemBase.Parent is IDragDropTarget target1)
                target1.DoDragOver(e);
        }
        /// <summary>
        /// Uses the same target lookup as OnDragOver but leaves e.Effects unchanged.
        /// </summary>
        public void DoDrop(FrameworkElement sender, DragEventArgs e)
        {
            if (sender == null)
                return;
            var viewmodel = sender.DataContext;
            if (viewmodel is IDragDropTarget target)
            {
                target.DoDrop(e);
                return;
            }
            if (viewmodel is ISubItemBase subItemBase && subItemBase.Parent is IDragDropTarget target1)
                target1.DoDrop(e);
        }
    }
}
