/*
 * Handles the PDO configs page's XAML events in the same way as the ESC page. Nothing happens
 * outside editing mode, and each handler finds its target in the sender's DataContext. Dragging
 * moves PdoEntry rows, and a drop is handed to the PdoConfig bound to the receiving DataGrid,
 * which applies it through DoDrop.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT;

public partial class EC_EXTENDGuidedEditor_PageControl_PdoConfigs : EC_EXTENDGuidedEditor_PageControl_Base<EC_EXTENDGuidedEditor_PageModel_PdoConfigs>
{
    public EC_EXTENDGuidedEditor_PageControl_PdoConfigs()
    {
        InitializeComponent();
    }

    private void OnDropEntry(object sender, DragEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as DataGrid)?.DataContext is not EC_EXTENDContentModel.PdoConfig cfg) return;
        cfg.DoDrop(e);
    }

    private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!IsEditing) return;
        base.FindDataGridFromSourceAndStartDrag<EC_EXTENDContentModel.PdoEntry>(sender, e);
    }

    private void OnAddEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        // The add button must be bound to the PdoConfig itself; a button bound to anything else
        // adds nothing.
        if ((sender as Button)?.DataContext is not EC_EXTENDContentModel.PdoConfig cfg) return;
        cfg.AddNewEntry();
    }

    private void OnRemoveEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        // The remove button's DataContext is the row's PdoEntry, which removes itself; other
        // contexts are ignored.
        if ((sender as Button)?.DataContext is EC_EXTENDContentModel.PdoEntry cfg) cfg.Remove();
    }

    private void OnAddConfig_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        ((sender as Button)?.DataContext as EC_EXTENDContentModel.PdoConfigCollection).AddNew();
    }
}
