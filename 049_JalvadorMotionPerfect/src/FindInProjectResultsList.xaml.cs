/*
 * Shows find results and one summary item in a list box, choosing a template and container style
 * by item type. Both selectors attach themselves to the list when constructed. MatchCount totals
 * the matches of every result and is announced as changed whenever the items change.
 * NextNearResult is a notifying property set by the results control; double-clicking a result row
 * selects that match.
 */
namespace Jalvador.MotionPerfect
{
	using SharedLibrary;
	using SharedLibrary.Interfaces;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.Linq;
	using System.Collections.Specialized;

	public partial class FindInProjectResultsList : ListBox, INotifyPropertyChanged
	{
		public FindInProjectResultsList()
		{
			InitializeComponent();
			// The selectors assign themselves to the list, so no reference is kept; they run after
			// InitializeComponent because they look up templates and styles defined in the markup.
			new MyItemTemplateSelector( this);
			new MyItemStyleSelector( this);
		}

		private object _nextNearResult;

		private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The summary row's data context is not an IFindReplaceResult, so double-clicking it
			// yields null and does nothing.
			IFindReplaceResult match = UIExtensions.GetDataContext<IFindReplaceResult>(sender);
			if (match != null)
			{
				MainWindow.Instance.RunTryCatchBlock(() => match.Select());
			}   //  if (match != null)
		}

		/// <summary>
		/// Counts results, i.e. FindInProjectMatch'es. 
		/// </summary>
		public int MatchCount
		{
			get
			{
				int count = 0;
				// Only IList sources are counted, and OfType skips the summary item; results
				// holding 2 and 5 matches give 7.
				IList list = this.ItemsSource as IList;
				if (list != null)
				{
					foreach (var res in list.OfType<IFindReplaceResult>())
					{
						count += res.Matches.Length;
					}
				}
				return count;
			}
		}
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			// MatchCount is computed rather than stored, so every item change must announce it.
			NotifyPropertyChanged(nameof(MatchCount));
		}

		public object NextNearResult
		{
			get { return _nextNearResult; }
			set
			{
				// Compared by reference; assigning the same object raises no notification.
				if (_nextNearResult != value)
				{
					_nextNearResult = value;
					NotifyPropertyChanged();
				}
			}
		}


		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			var eh = PropertyChanged;
			if (eh != null)
			{
				eh(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
		#region item view style selector

		public class MyItemTemplateSelector : System.Windows.Controls.DataTemplateSelector
		{
			private System.Windows.Controls.ListBox _owner;
			private DataTemplate _resultItemTemplate;
			private DataTemplate _summaryItemTemplate;
			private DataTemplate _summaryItemOverflowTemplate;

			public MyItemTemplateSelector(ListBox owner)
			{
				_owner = owner;
				_resultItemTemplate = owner.FindResource("ResultItemTemplate") as DataTemplate;
				_summaryItemTemplate = owner.FindResource("SummaryItemTemplate") as DataTemplate;
				_summaryItemOverflowTemplate = owner.FindResource("SummaryItemOverflowTemplate") as DataTemplate;

				owner.ItemTemplateSelector = this;
			}

			public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
			{
				if (item is IFindReplaceResult)
					return _resultItemTemplate;

				var itemsSource = _owner.ItemsSource as IList;
				// The count includes the summary item, so 1024 results plus the summary (1025
				// items) switches the summary row to the overflow template.
				if (itemsSource != null && itemsSource.Count > 1024)
					return _summaryItemOverflowTemplate;

				return _summaryItemTemplate;
			}
		}

		class MyItemStyleSelector : System.Windows.Controls.StyleSelector
		{
			private System.Windows.Style _summaryItemStyle;

			public MyItemStyleSelector(System.Windows.Controls.ItemsControl control)
			{
				_summaryItemStyle = control.FindResource("SummaryItemStyle") as System.Windows.Style;

				control.ItemContainerStyleSelector = this;
			}

			public override System.Windows.Style SelectStyle(object item, System.Windows.DependencyObject container)
			{
				// Result rows get null, which leaves them on the default container style; only the
				// summary row gets the special style.
				return (item is IFindReplaceResult) ? null : _summaryItemStyle;
			}
		}
		#endregion
	}
}
