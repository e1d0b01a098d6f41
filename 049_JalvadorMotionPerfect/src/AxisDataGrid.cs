using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// DataGrid which fixes a bug with the enter key.
    /// </summary>
    public class AxisDataGrid : DataGrid
    {
        /// <summary>
        /// OnKeyDown overriden to fix a bug with the enter key.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnKeyDown( KeyEventArgs e )
        {
            // The cell and its row item are captured before the base handler runs, because the
            // base handling of Return moves to another row.
            DataGridCell cell = e.OriginalSource as DataGridCell;
            if( cell == null )
            {
                // While editing, the key comes from the TextBox inside the cell, so the cell is
                // found by walking up the visual tree.
                TextBox tb = e.OriginalSource as TextBox;
                if( tb != null )
                    cell = tb.FindVisualParent<DataGridCell>();
            }
            object dataContext = cell == null ? null : cell.DataContext;
            base.OnKeyDown( e );

            if( e.Key == Key.Return )
            {
                if( ( e.KeyboardDevice.Modifiers & ModifierKeys.Control ) == 0
                    // On the intial taping of return a new edit box will not have been created yet.
                    // This will leave us still in the cell which was taped and we are fixing it before
                    // both cells start editing.  it is important that the Editing comand is not used at
                    // this location as it doesn't result in the usual key down function of the DataGrid
                    // happening which is required.
                    && cell != null )
                {
                    // Moves selection and the current cell back to the row where Return was
                    // pressed; Ctrl+Return is left to the base behaviour.
                    SelectedItem = dataContext;
                    CurrentCell = new DataGridCellInfo( dataContext, cell.Column );
                }
            }
        }
    }
}
