using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Jalvador.PlugIns.Visualization3D {
  public partial class Visualization3DResourceDictionary : ResourceDictionary, IComponentConnector {
    public Visualization3DResourceDictionary() {
      InitializeComponent();
    }

    /// <summary>
    /// Each thread that asks for the instance gets its own dictionary, so WPF objects created from
    /// it are not shared across threads.
    /// </summary>
    [ThreadStatic]
    static Visualization3DResourceDictionary _instance;
    public static Visualization3DResourceDictionary Instance {
      get {
        if (_instance == null) { _instance = new Visualization3DResourceDictionary(); }
        return _instance;
      }
    }

    /// <summary><para>Utility method to open a context menu that already contains items and has item handlers set.</para>
    /// <para>The menu's <see cref="ContextMenu.DataContext"/> property becomes the provided data context.
    /// The menu's <see cref="ContextMenu.PlacementTarget"/> is set to the provided placement target.</para>
    /// </summary>
    /// <param name="itemsSource">If not <c>null</c> then this is set to the <see cref="ContextMenu.ItemsSource"/> property</param>
    public static void OpenDynamicContextMenu(FrameworkElement resources, string menuResourceKey,
      object dataContext, UIElement placementTarget, IEnumerable itemsSource = null) {
      // resources is typically the visual tree element that the menu will be attached to. Placing the menu in this tree
      // gives it access to the resource dictionaries, which might contain resources that (item) templates will reference.
      if (resources.TryFindResource(menuResourceKey) is ContextMenu contextMenu) {
        contextMenu.PlacementTarget = placementTarget;
        contextMenu.Placement = PlacementMode.Bottom;
        contextMenu.DataContext = dataContext;
        // A null itemsSource keeps whatever items the menu resource already defines.
        if (itemsSource != null) { contextMenu.ItemsSource = itemsSource; }
        // The handler removes itself on close. If the resource returns the same menu each time,
        // repeated opens do not stack handlers.
        contextMenu.Closed += OnDynamicContextMenuClosed;
        contextMenu.IsOpen = true;
      }
    }

    /// <summary>Reset the data context when a context menu is closed</summary>
    private static void OnDynamicContextMenuClosed(object sender, EventArgs e) {
      if (sender is ContextMenu cm) {
        cm.DataContext = null;          // Use the normal DataContext lookup method
        cm.Closed -= OnDynamicContextMenuClosed;
      }
    }
  }
}
