/*
 * Wizard page for editing the device's init commands in a grid. It is included only outside simple
 * mode with a device loaded, and its Next button shows the create operation title whenever a
 * context exists. Rows can be added, removed and reordered by drag and drop. Read-only commands
 * cannot be removed, dragged, or be the source or target of a move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageSDO.xaml
    /// </summary>
    public partial class PageSDO : PageBase
    {
        public PageSDO(WizardDialog parent) : base(Localizable.StrInitCommands, Localizable.StrSetupInitCommands_SDOOrSoE_, parent)
        {
            this.InitializeComponent();

            UpdateNextButtonText();

            Context.PropertyChanged += OnContextPropertyChanged;

            // Call once by hand so inclusion and button text reflect the state at construction.
            this.OnContextPropertyChanged(null, new PropertyChangedEventArgs(nameof(Context.IsSimpleMode)));
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.IsSimpleMode))
            {
                this.IsIncluded = (Context != null && Context.Device != null && !Context.IsSimpleMode);
                UpdateNextButtonText();
            }
        }

        private void UpdateNextButtonText()
        {
            if (Context != null)
            {
                // This wizard is for creating a new device
                NextButtonText = Context.CreateOperationTitle;
            }
            else
            {
                NextButtonText = DefaultNextButtonText;
            }
        }

        #region InitCommands

        private void OnDragEntry_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            // Climbs the visual tree from the row's drag handle with no depth limit to find the
            // owning grid; without a grid the drag does not start.
            DataGrid itemsControl = (fe == null ? null : fe.FindVisualParent<DataGrid>(Int32.MaxValue));
            if (itemsControl != null)
            {
                // The callback runs per dragged item; setting Cancel stops read-only commands from
                // being picked up.
                DragAndMoveManager<InitCmd>.StartDragging(itemsControl, e, (o, c) =>
                {
                    // Prohibit dragging read-only commands
                    c.Cancel = (o as InitCmd).IsReadOnly;
                });
            }
        }

        private void OnAddEntry_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // The Add button's DataContext is expected to be the command collection itself;
            // otherwise the click does nothing.
            ObservableCollection<InitCmd> entries = (bt == null ? null : bt.DataContext as ObservableCollection<InitCmd>);
            if (entries == null)
            {
                return;
            }

            // New rows are always CoE commands, added at the end and then selected so the user can
            // edit them straight away.
            InitCmd entry = new InitCmd_CoE();
            entries.Add(entry);

            // Select the newly inserted entry
            __grid.SelectedItem = entry;
        }

        private void OnRemoveEntry_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            InitCmd entry = (bt == null ? null : bt.DataContext as InitCmd);
            if (entry != null && !entry.IsReadOnly)
            {
                // Remove at runtime
                Context.Device.InitCmds.Remove(entry);
            }
        }

        private void OnDropEntry(object sender, DragEventArgs e)
        {
            DataGrid itemsControl = sender as DataGrid;
            ObservableCollection<InitCmd> entries = (itemsControl == null ? null : itemsControl.ItemsSource as ObservableCollection<InitCmd>);
            if (entries == null)
            {
                return;
            }

            // The callback receives the old and new index; e.g. dragging row 3 onto row 0 is
            // ignored if either row is read-only, which keeps read-only commands at fixed
            // positions.
            DragAndMoveManager<InitCmd>.DoDrop(e, entries, (col, o, n) =>
            {
                InitCmd entry1 = entries[o];
                InitCmd entry2 = entries[n];
                if (entry1.IsReadOnly || entry2.IsReadOnly)
                {
                    // Not allow to move if dest and/or src IsReadOnly
                    return;
                }

                // Move at runtime
                entries.Move(o, n);
            });
        }
        #endregion
    }
}
