using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.Visualization3D {
  /// <summary>
  /// The error strip of the 3D tool window: one line per registered error, read from the
  /// DataContext (the tool's collection of (origin, message) pairs), newest at the bottom.
  /// </summary>
  public class ErrorListControl : UserControl {
    public ErrorListControl() {
      var list = new ListBox();
      list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
      list.DisplayMemberPath = "Item2";
      Content = list;
    }
  }
}
