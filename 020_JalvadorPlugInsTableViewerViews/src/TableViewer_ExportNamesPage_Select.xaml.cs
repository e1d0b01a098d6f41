/*
 * Wizard page that shows the exportable ranges in a list box, each with a check box, so the user
 * can pick which to export. The ranges given to the constructor become the list's items, and each
 * item's IsSelected carries the choice. Ticking or clearing a check box on an item that is part of
 * the list's selection copies that state to every selected item, so a multi-selection can be
 * switched in one click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using TableViewer = Jalvador.PlugIns.TableViewer;
using static Jalvador.SharedLibrary.ExportNamesWizard;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.TableViewer.Views {
    /// <summary>
    /// Interaction logic for TableViewer_ExportNamesPage_Select.xaml
    /// </summary>
    public partial class TableViewer_ExportNamesPage_Select : WizardPageBase
    {
        public TableViewer_ExportNamesPage_Select(WizardDialog dialog, IEnumerable<IRange> ranges)
            : base(SharedLibrary.Properties.Localizable.StrSelectRanges,
                  SharedLibrary.Properties.Localizable.StrSelectWhichRangesYouWouldLikeToExport_,
                  dialog)

        {
            InitializeComponent();
            __lbRangesSelector.ItemsSource = ranges;
        }

        public override string HelpKeyword => "MotionPerfect/Table_Viewer";

        /// <summary>
        /// The check box is bound to IsSelected, and change notification keeps the other selected
        /// rows' boxes in step when their IsSelected is set from code.
        /// </summary>
        public interface IRange : INotifyPropertyChanged
        {
            bool IsSelected { get; set; }
            string Description { get; }
        }

        private void Selection_CheckUncheck( object sender, RoutedEventArgs e )
        {
            var chkBox = sender as CheckBox;
            var range = chkBox?.DataContext as IRange;
            if ( range != null )
            {
                var selectedItems = __lbRangesSelector.SelectedItems;
                // If the clicked item is not in the list's selection, only its own check box
                // changes.
                if ( selectedItems.Contains( range ) )
                {
                    // The selection is copied to an array before the assignments, and each
                    // selected range takes the clicked range's new state.
                    Array.ForEach( selectedItems.Cast<IRange>().ToArray(), rs => rs.IsSelected = range.IsSelected );
                }
            }
        }
    }
}
