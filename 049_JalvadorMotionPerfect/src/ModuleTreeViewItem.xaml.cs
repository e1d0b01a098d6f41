/*
 * Per-thread, lazily created resource dictionary that exposes tree view templates, a style and
 * header elements by key, and handles two item actions. A double-click on a selected item opens
 * its module's tool window. A menu click renames an axis through a dialog.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public partial class ModuleTreeViewItem
  {
    [System.ThreadStatic]
    private static ModuleTreeViewItem _instance;

    public static ModuleTreeViewItem Instance
    {
        // The ThreadStatic field gives each thread its own instance, created on first read.
        get => _instance ?? (_instance = new ModuleTreeViewItem());
    }

    public IEnumerable DefaultItemSource => defaultItemSource;

    /// <summary>
    /// A one-element sequence holding 0, so anything bound to DefaultItemSource gets exactly one
    /// item.
    /// </summary>
    private IEnumerable defaultItemSource = Enumerable.Repeat(0, 1);

    public ModuleTreeViewItem()
    {
       InitializeComponent();
       ((PropertyValueTemplateSelector)this["IsAxisTemplateSelector"]).Template0 = (DataTemplate)this.DeviceTreeViewItemDataTemplate;
    }
    public HierarchicalDataTemplate DeviceTreeViewItemDataTemplate => this["DeviceTreeViewItemDataTemplate"] as HierarchicalDataTemplate;
    public Style DeviceStyleTreeViewItem => this["DeviceStyleTreeViewItem"] as Style;
    public Grid EtherCATHeader => this["EtherCATHeader"] as Grid;
    public StackPanel RTEXHeader => this["RTEXHeader"] as StackPanel;
    public Grid MSBusHeader => this["MSBusHeader"] as Grid;
    void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var item = sender as TreeViewItem;
      // Double-clicks on unselected items stop here, before any tool window is opened.
      if (!item.IsSelected)
      {
        return;
      }
      // Opens the module's tool window for this item; navigation happens only when that window is
      // a string navigator, with an empty target and the module.
      if (item?.DataContext is IDiagramModuleViewModel vm && (vm.Module.OpenToolWindow(item) is INavigator<string> navigator))
      {
        navigator.NavigateTo(string.Empty, vm.Module);
      }
    }
    void RenameAxisItem_Click(object sender, RoutedEventArgs e)
    {
      var menuItem = (sender as MenuItem)?.DataContext as IntelligentDeviceDiagramViewModel;
      if (menuItem?.Module is IIntelligentAxis ia)
      {
        var axis = ia.Axis;
        if (axis != null)
        {
          // The dialog is anchored to the element that raised the event, or to the menu item if
          // that is not a FrameworkElement; its return value replaces the axis's friendly name.
          axis.FriendlyName = SharedLibrary.RenameDlg.ShowRenameDlg((e.OriginalSource as FrameworkElement)??(sender as FrameworkElement), axis.FriendlyName, null);
        }
      }
    }
  }
}
