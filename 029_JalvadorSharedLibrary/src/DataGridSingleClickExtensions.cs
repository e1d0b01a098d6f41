using System;

namespace Jalvador.SharedLibrary
{
    public static class DataGridSingleClickExtensions
    {                                             
        /// <summary>                                 
        /// Event that places the cell into edit mode.
        /// </summary>                                
        public static void DataGridCell_PreviewMouseLeftButtonDown(this System.Windows.UIElement me, object sender, System.Windows.Input.MouseButtonEventArgs e)
        {    
            //
            // Figure out which cell in which row was clicked and place the datagrid in edit mode for that cell.
            //
            System.Windows.Controls.DataGridCell cell = sender as System.Windows.Controls.DataGridCell;
            if (cell != null 
             && !cell.IsEditing
             && !cell.IsReadOnly)
            {
                //
                // Clicking on a cell does not focus the cell. This means that clicking once on a cell and trying to
                // mark it for edit will have no effect. So focus the cell before starting the process to mark it for
                // edit.
                //
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                System.Windows.Controls.DataGrid dataGrid = UIExtensions.FindVisualParent<System.Windows.Controls.DataGrid>(cell, Int32.MaxValue);
                if (dataGrid != null)
                {
                    // A combo box cell enters edit mode and its drop-down is opened on a
                    // background dispatcher pass, after the editing template has been loaded.
                    if (cell.Content is System.Windows.Controls.ComboBox cb)
                    {
                        dataGrid.BeginEdit(e);
                        cell.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                               new Action(delegate { cb.IsDropDownOpen = true; }));
                    }
                    else if (dataGrid.SelectionUnit != System.Windows.Controls.DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        System.Windows.Controls.DataGridRow row = UIExtensions.FindVisualParent<System.Windows.Controls.DataGridRow>(cell, Int32.MaxValue);
                        if (row != null && !row.IsSelected) row.IsSelected = true;
                    }
                }
                
            }
        }

        public static void SetFocusToRowDetails(this System.Windows.Controls.DataGrid dg, object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.DataGridRow row = sender as System.Windows.Controls.DataGridRow;
            // A disabled grid takes no focus; a null grid does not block it.
            if (row != null && !row.IsKeyboardFocusWithin && dg?.IsEnabled != false)
            {
                // The row is made focusable only to take focus, then focus moves on to the first
                // element inside it, such as the details.
                row.Focusable = true;
                row.Focus();
                var request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                (System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement)?.MoveFocus(request);
            }
        }
    }
}
