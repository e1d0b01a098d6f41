/*
 * Code-behind for a resource dictionary whose data-grid combo boxes commit the grid's pending edit
 * as soon as the user picks a value from the open drop-down.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for MC_CONFIGEditorResourceDictionary.xaml
    /// </summary>
    public partial class MC_CONFIGEditorResourceDictionary : ResourceDictionary
    {
        public MC_CONFIGEditorResourceDictionary()
        {
            InitializeComponent();
        }

        private void DataGridComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            var dg = cb.FindVisualParent<DataGrid>();
            if (cb != null && cb.IsDropDownOpen && dg != null)
            {
                // The commit is queued on the dispatcher, not run inline, so it happens after the
                // selection change has finished. Selections made while the drop-down is closed do
                // not trigger it.
                cb.Dispatcher.BeginInvoke(new Func<bool>(dg.CommitEdit));
            }
        }
    }
}
