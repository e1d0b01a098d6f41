using System;
using System.Windows.Forms;

namespace Jalvador.HMIClient.Inspector
{
    /// <summary>
    /// The inspector's read-only grids: no row adding or editing by the user, no row headers,
    /// whole-row selection.
    /// </summary>
    internal class MyDataGridView : DataGridView
    {
        public MyDataGridView()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            ReadOnly = true;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BackgroundColor = System.Drawing.SystemColors.Window;
        }
    }
}
