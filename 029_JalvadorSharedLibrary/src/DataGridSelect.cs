using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Methods that extend DataGrid selection functionality
  /// </summary>
  public static class DataGridSelect
  {
    /// <summary>
    /// Set the current selection by clicking in an empty area under the listing.
    /// </summary>
    public static readonly DependencyProperty SelectOnClickOutsideProperty = DependencyProperty.RegisterAttached("SelectOnClickOutside", typeof(bool), typeof(DataGrid), new PropertyMetadata(OnSelectOnClickOutsideChanged));

    #region Selection outside of list & keep focus region 

    private static void OnSelectOnClickOutsideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // incoming element should always be a data grid
      DataGrid target = d as DataGrid;
      if (target != null)
      {
        // unhook the expected mouse event handler...
        target.MouseDown -= OnSelectOnClickOutside_MouseDown;

        // and re-enact the callback, if we are enabling the feature
        if ((bool)e.NewValue)
        {
          target.MouseDown += OnSelectOnClickOutside_MouseDown;
        }
      }
    }

    private static void OnSelectOnClickOutside_MouseDown(object sender, MouseButtonEventArgs e)
    {
      DataGrid _DataGrid = sender as DataGrid;
      if (_DataGrid != null)
      {
        IInputElement element = e.MouseDevice.DirectlyOver;
        if (element != null && element is FrameworkElement)
        {
          // Clicks with no DataGridRow ancestor, such as empty space or headers, change nothing.
          DataGridRow dataGridRow = (element as DependencyObject).FindVisualParent<DataGridRow>();

          // if the click was made on a row that isn't already selected, then it must have happened outside of any currently selected rows, so change the selection and give it focus
          if (dataGridRow != null)
          {
            // Rows that are already selected are left alone, so clicking inside a multi-row
            // selection does not collapse it to a single item.
            if (!dataGridRow.IsSelected)
            {
              _DataGrid.SelectedItem = dataGridRow.DataContext;
              _DataGrid.Focus();
            }
          }
        }
      }
    }

    #endregion

    #region Property Accessors

    public static void SetSelectOnClickOutside(UIElement element, bool value)
    {
      element.SetValue(SelectOnClickOutsideProperty, value);
    }

    public static bool GetSelectOnClickOutside(UIElement element)
    {
      return (bool)element.GetValue(SelectOnClickOutsideProperty);
    }

    #endregion
  }
}
