/*
 * A wizard page that lists the given ranges in a list box so the user can tick which ones to
 * export. Ticking or unticking the checkbox of a range that is among the list box's selected items
 * gives every selected range the same state, so a whole selection can be switched at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for TableViewer_ExportNamesPage_Select.xaml
	/// </summary>
	public partial class TableViewer_ExportNamesPage_Select : WizardPageBase
	{
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Table_Viewer"; }
        }
		public TableViewer_ExportNamesPage_Select(WizardDialog dialog,IEnumerable<IRange> ranges)
            : base(Jalvador.SharedLibrary.Properties.Localizable.StrSelectRanges, Jalvador.SharedLibrary.Properties.Localizable.StrSelectWhichRangesYouWouldLikeToExport_, dialog)
		{
			this.InitializeComponent();
            __lbRangesSelector.ItemsSource = ranges;
		}

        public interface IRange : INotifyPropertyChanged
        {
            bool IsSelected { get; set; }
            string Description { get; }
        }

        /// <summary>
        /// Runs on both check and uncheck; it only acts when the checkbox's DataContext is an
        /// IRange.
        /// </summary>
        private void Selection_CheckUncheck(object sender, RoutedEventArgs e)
        {
            CheckBox @this = sender as CheckBox;
            var range = @this != null ? @this.DataContext as IRange : null;
            if (range != null)
            {
                System.Collections.IList selectedItems = __lbRangesSelector.SelectedItems;
                // A range outside the current selection changes alone; only a ticked range that is
                // part of the selection spreads its state to the others.
                if (selectedItems.Contains(range))
                {
                    // ToArray takes a snapshot, so the loop works over a fixed array rather than
                    // the live SelectedItems list while IsSelected values change.
                    Array.ForEach(selectedItems.Cast<IRange>().ToArray(),
                        (rs => { rs.IsSelected = range.IsSelected; }));
                }   
            } 
        }


    }
}
