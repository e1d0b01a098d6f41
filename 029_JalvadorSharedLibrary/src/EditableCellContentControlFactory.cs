/*
 * Singleton factory that creates EditableCell editors for a CellContentControl and routes
 * BeginEdit, EndEdit and IsEditing to them. The cell's IsEditingChanged event is hooked to the
 * control's end-of-edit handler. Starting an edit waits until the cell is loaded and then defers
 * focus and BeginEdit through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class EditableCellContentControlFactory : Singleton<EditableCellContentControlFactory>, ICellContentControlFactoryBase
    {
        public object CreateEditingElement(Style editingElementStyle, CellContentControl control)
        {
            var ret = new EditableCell
            {
                Style = editingElementStyle
            };
            ret.IsEditingChanged += control.OnEditingElementEndEditing;
            return ret;
        }

        public void BeginEdit(object editingElement, string forceText)
        {
            if (editingElement is EditableCell cell)
            {
                // The edit cannot start on a cell that is not yet loaded. Focus and BeginEdit are
                // therefore queued from the Loaded handler, after the loading work in progress.
                cell.Loaded += new RoutedEventHandler((o, e) =>
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        cell.Focus();
                        cell.BeginEdit(forceText);
                    }));
                });
            }
        }

        public void EndEdit(object editingElement, bool commit)
        {
            if (editingElement is EditableCell cell)
            {
                // EndEdit is only forwarded while the cell is editing, so repeated calls do
                // nothing.
                if (cell.IsEditing)
                    cell.EndEdit(commit);
            }
        }

        public bool IsEditing(object editingElement)
        {
            return editingElement is EditableCell cell && cell.IsEditing;
        }
    }
}
