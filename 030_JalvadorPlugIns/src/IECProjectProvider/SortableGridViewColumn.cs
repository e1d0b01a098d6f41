using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider
{
  /// <summary>
  /// List column that carries its own sort direction; only one column of the linked GridView is
  /// sorted at a time.
  /// </summary>
  public class SortableGridViewColumn : GridViewColumn
  {
    // Using a DependencyProperty as the backing store for GridView.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty GridViewProperty = DependencyProperty.Register("GridView", typeof(GridView), typeof(SortableGridViewColumn));

    public SortableGridViewColumn()
    {
    }

    public GridView GridView
    {
      get { return (GridView)GetValue(GridViewProperty); }
      set { SetValue(GridViewProperty, value); }
    }

    // Using a DependencyProperty as the backing store for ColumnName.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ColumnNameProperty =
        DependencyProperty.Register("ColumnName", typeof(string), typeof(SortableGridViewColumn));

    public string ColumnName
    {
      get { return (string)GetValue(ColumnNameProperty); }
      set { SetValue(ColumnNameProperty, value); }
    }

    // Using a DependencyProperty as the backing store for Sort.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty SortProperty =
        DependencyProperty.Register("Sort", typeof(SortDirection), typeof(SortableGridViewColumn), new PropertyMetadata(SortDirection.None, OnSortByPropertyChanged));

    public SortDirection Sort
    {
      get { return (SortDirection)GetValue(SortProperty); }
      set { SetValue(SortProperty, value); }
    }

    /// <summary>
    /// Setting a direction other than None clears every other sortable column in GridView. The
    /// cleared columns reenter this handler with None and stop there, so there is no recursion
    /// loop.
    /// </summary>
    private static void OnSortByPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      SortableGridViewColumn column = sender as SortableGridViewColumn;
      if (column != null)
        if (column.Sort != SortDirection.None && column.GridView != null)
          foreach (var c in column.GridView.Columns.OfType<SortableGridViewColumn>()) {
            if (c != column)
              c.Sort = SortDirection.None;
        }
    }

    /// <summary>
    /// Any state other than Ascending, including None, goes to Ascending, so a first click always
    /// sorts ascending.
    /// </summary>
    public void ToggleSortProperty()
    {
      if (Sort == SortDirection.Ascending)
        Sort = SortDirection.Descending;
      else
        Sort = SortDirection.Ascending;
    }
  }
}
