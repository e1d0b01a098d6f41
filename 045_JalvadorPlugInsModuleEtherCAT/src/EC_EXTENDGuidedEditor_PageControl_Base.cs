#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Base for the guided-editor page controls. Every member reads through the DataContext, so all
    /// of them are null until a page model of type TPage is bound.
    /// </summary>
    public class EC_EXTENDGuidedEditor_PageControl_Base<TPage> : UserControl
        where TPage : EC_EXTENDGuidedEditor_PageModel_Base
    {
        /// <summary>
        /// The datacontext will be the page asociated with this UserControl.
        /// </summary>
        public TPage? Page => this.DataContext as TPage;

        public EC_EXTENDGuidedEditorControl? Editor => Page?.Editor;
        public EC_EXTENDContentModel? Model => Page != null ? Page.Model : null;

        /// <summary>
        /// Is simply <c>Model?.IsEditing == true</c>
        /// </summary>
        public bool IsEditing => this.Model?.IsEditing == true;

        /// <summary>
        /// <para>Call from MouseDown-type events to find the surrounding data grid and start dragging.</para>
        /// <para>(Implementations must ensure that <see cref="DragAndMoveManager{T}"/> handles <paramref name="e"/> in
        /// a way that leaves the event alone properly to be handled later.)</para>
        /// </summary>
        /// <typeparam name="TEntry"></typeparam>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void FindDataGridFromSourceAndStartDrag<TEntry>(object sender, MouseButtonEventArgs e)
            where TEntry : class
        {
            // Dragging is only allowed while the model is in editing mode. With no model, nothing
            // happens.
            if (this.Model is not { IsEditing: true } model) return;
            if (sender is not FrameworkElement fe) return;
            // The handler may sit on a cell element, so the grid is found by walking up the visual
            // tree. Without a surrounding DataGrid there is nothing to drag within.
            if (fe.FindVisualParent<DataGrid>() is not { } dg) return;
            DragAndMoveManager<TEntry>.StartDragging(dg, e);
        }
    }
}
