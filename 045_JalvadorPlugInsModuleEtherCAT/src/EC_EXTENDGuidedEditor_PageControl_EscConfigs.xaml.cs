/*
 * Handles the ESC configs page's XAML events. Each handler returns at once unless the bound model
 * is in editing mode. Otherwise it takes its target from the sender's DataContext and hands the
 * work to that object or to static helpers on EC_EXTENDGuidedEditorControl. Reordering entries
 * takes two steps: a left-button preview press on a row starts a drag of EscEntry items from the
 * enclosing DataGrid, and a drop on a grid bound to an EscConfig is passed to that config's
 * DoDrop.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT;

public partial class EC_EXTENDGuidedEditor_PageControl_EscConfigs : EC_EXTENDGuidedEditor_PageControl_Base<EC_EXTENDGuidedEditor_PageModel_EscConfigs>
{
    public EC_EXTENDGuidedEditor_PageControl_EscConfigs()
    {
        InitializeComponent();
    }

    private void OnDropEntry(object sender, DragEventArgs e)
    {
        if (!IsEditing) return;
        // Only a DataGrid whose DataContext is an EscConfig accepts the drop; any other sender
        // returns without touching the event.
        if ((sender as DataGrid)?.DataContext is not EC_EXTENDContentModel.EscConfig cfg) return;
        cfg.DoDrop(e);
    }

    private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!IsEditing) return;
        // The base helper repeats the editing check and also needs the sender to sit inside a
        // DataGrid, or no drag starts.
        base.FindDataGridFromSourceAndStartDrag<EC_EXTENDContentModel.EscEntry>(sender, e);
    }

    private void OnAddEscConfig_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        ((sender as Button)?.DataContext as EC_EXTENDContentModel.EscConfigCollection).AddNew();
    }

    private void OnCopyEscConfig_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as Button)?.DataContext is EC_EXTENDContentModel.EscConfig escConfig)
        {
            EC_EXTENDGuidedEditorControl.DuplicateEscConfig(escConfig);
        }
    }

    private void OnRemoveEscConfig_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as Button)?.DataContext is EC_EXTENDContentModel.EscConfig escConfig)
        {
            EC_EXTENDGuidedEditorControl.RemoveEscConfig(escConfig);
        }
    }

    private void OnRemoveEscEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as Button)?.DataContext is EC_EXTENDContentModel.EscEntry entry) entry.Remove();
    }

    private void OnAddEntry_Click(object sender, RoutedEventArgs e)
    {
        if (!IsEditing) return;
        if ((sender as Button)?.DataContext is not EC_EXTENDContentModel.EscConfig cfg) return;
        cfg.AddNewEntry();
    }
}
