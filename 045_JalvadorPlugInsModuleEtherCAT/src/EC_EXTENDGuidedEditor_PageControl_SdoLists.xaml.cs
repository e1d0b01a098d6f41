/*
 * Handles the SDO init command list page's XAML events. Handlers do nothing outside editing mode,
 * and otherwise act on the object bound to the sender. SdoInitCmdEntry rows are dragged from their
 * DataGrid and dropped onto the SdoInitCmdList bound to the target grid, which applies the move
 * through DoDrop.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT;

public partial class EC_EXTENDGuidedEditor_PageControl_SdoLists : EC_EXTENDGuidedEditor_PageControl_Base<EC_EXTENDGuidedEditor_PageModel_SdoLists>
{
    public EC_EXTENDGuidedEditor_PageControl_SdoLists()
    {
        InitializeComponent();
    }
    private void OnDropEntry(object sender, DragEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as DataGrid)?.DataContext is not EC_EXTENDContentModel.SdoInitCmdList cfg) return;
        cfg.DoDrop(e);
    }
    private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!IsEditing) return;
        base.FindDataGridFromSourceAndStartDrag<EC_EXTENDContentModel.SdoInitCmdEntry>(sender, e);
    }
    private void OnRemoveEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        ((sender as Button)?.DataContext as EC_EXTENDContentModel.SdoInitCmdEntry)?.Remove();
    }
    private void OnAddEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        // Add buttons are bound to the list itself, so a button whose DataContext is anything else
        // adds no entry.
        if ((sender as Button)?.DataContext is not EC_EXTENDContentModel.SdoInitCmdList cfg) return;
        cfg.AddNewEntry();
    }
    private void OnAddList_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        ((sender as Button)?.DataContext as EC_EXTENDContentModel.SdoInitCmdListCollection).AddNew();
    }
}
