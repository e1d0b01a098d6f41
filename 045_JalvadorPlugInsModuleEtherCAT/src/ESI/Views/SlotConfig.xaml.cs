/*
 * Edits the slot list of the Device bound as this control's DataContext. Adding opens a
 * SlotPopupEditor over the control, and the popup itself appends the new slot. Removing refuses to
 * drop a template's slots below its minimum count and reports the refusal as an error. Rows can be
 * reordered by dragging; DragAndMoveManager tracks the drag, and the drop moves the slot inside
 * the ObservableCollection behind the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for SlotConfig.xaml
    /// </summary>
    public partial class SlotConfig : UserControl
    {
        public SlotConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null when the DataContext is not a Device.
        /// </summary>
        public Device Context => DataContext as Device;

        #region Drag&Drop emulation.

        /// <summary>
        /// Dragging starts from the pressed row element. The grid that owns the row is found by
        /// walking up the visual tree with no depth limit.
        /// </summary>
        private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var list = fe == null ? null : fe.FindVisualParent<DataGrid>(Int32.MaxValue);
            if (list != null)
            {
                // The callback sets Cancel to false, so any drag that starts here is allowed to
                // continue.
                DragAndMoveManager<Slot>.StartDragging(list, e, (o, c) => c.Cancel = false);
            }
        }

        private void OnAddEntry_Click(object sender, RoutedEventArgs e)
        {
            var firstTemplate = Context.SlotTemplates.FirstOrDefault();
            // When the device has no slot templates, there is nothing to offer, so no popup opens.
            if (firstTemplate == null)
            {
                return;
            }
            // The first template's name seeds the popup's text. The popup also gets the device,
            // because it adds the slot itself when applied.
            var control = new SlotPopupEditor(firstTemplate.DisplayName, Context.SlotTemplates, Context);
            control.Title = Localizable.StrSelectSlot;
            control.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            control.PlacementTarget = this;
            control.IsOpen = true;
        }

        private void OnRemoveEntry_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                var entry = btn == null ? null : btn.DataContext as Slot;
                if (entry != null)
                {
                    // Securing minimum occurrences.
                    if (Context.Slots.Where(s => s.Template.DisplayName == entry.Template.DisplayName).Count() <= entry.Template.MinOccurrences)
                    {
                        throw new ApplicationException(string.Format(Localizable.StrSlot_0_MustOccurAtLeast_1_Times, entry.Template.DisplayName, entry.Template.MinOccurrences));
                    }
                    Context.Slots.Remove(entry);
                }
            }
            catch (Exception ex)
            {
                // The error is shown to the user and not rethrown, so the slot list stays
                // unchanged.
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// A drop only has an effect when the grid's ItemsSource is an ObservableCollection of
        /// Slot.
        /// </summary>
        private void OnDropEntry(object sender, DragEventArgs e)
        {
            var list = sender as DataGrid;
            var entries = list == null ? null : list.ItemsSource as ObservableCollection<Slot>;
            if (entries == null)
            {
                return;
            }
            // DoDrop supplies the old and new indices. Move reorders the collection in place, so
            // the bound grid updates without replacing its source.
            DragAndMoveManager<Slot>.DoDrop(e, entries, (c, o, n) =>
            {
                var removedItem = entries[o];
                var removingItem = entries[n];
                entries.Move(o, n);
            });
        }

        #endregion Drag&Drop emulation.
    }
}
