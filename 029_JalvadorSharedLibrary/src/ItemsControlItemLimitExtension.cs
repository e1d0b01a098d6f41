using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// An item extender that has limit on the item count.
  /// As an example we can use a ListBox.
  /// If we set the ItemCountLimit = 5, then
  /// a maximum of 5 items will be shown in the ListBox,
  /// and an extra item with a ">>" label will be shown.
  /// If no items are scrolled out of view the ">>" item
  /// will disappear.
  /// If items are scrolled out of view the ">>" item
  /// will show and when accessing this item by hovering the mouse over it
  /// a dropdown panel will be shown with the extra items that are above the limit.
  /// <see cref="LimitedItemsControlCollection"/>
  /// 
  /// <remarks>
  /// For this extender to work successfully the ItemsSource for the control
  /// is be set indirectly, ie use CoerceValue like so:
  /// 
  /// <ListBox ...  
  /// ItemsSource="{Binding Items, RelativeSource={RelativeSource Self}}"
  /// .../>
  /// </remarks>
  /// <example>
  /// <ItemsControl.ItemsSource>
  ///   <Binding
  ///    Path="Items"
  ///    RelativeSource="{RelativeSource Self}"
  ///    Converter="{StaticResource ItemsControlItemLimitConverter}">
  ///    <Binding.ConverterParameter>
  ///     <MultiBinding Converter="{StaticResource NullNumberConverter}">
  ///      <Binding Path="ItemLimit" RelativeSource="{RelativeSource Self}"/>
  ///      <Binding Source="{StaticResource MAX_NUMBER_OF_ITEMS}"/>
  ///     </MultiBinding>
  ///    </Binding.ConverterParameter>
  ///    <Binding.TargetNullValue>
  ///     <x:Array Type="{x:Type System:String}">
  ///      <System:String>?</System:String>
  ///     </x:Array>
  ///    </Binding.TargetNullValue>
  ///    <Binding.FallbackValue>
  ///     <x:Array Type="{x:Type System:String}">
  ///      <System:String>?</System:String>
  ///     </x:Array>
  ///    </Binding.FallbackValue>
  ///   </Binding>
  /// </ItemsControl.ItemsSource>
  /// </example>
  /// </summary>
  public static class ItemsControlItemLimitExtension
  {
    /// <summary>
    /// Helper method for creating menu item to access overflow items menu.
    /// </summary>
    public static MenuItem CreateExtenderMenuItem(
      this ItemsControl This,
      object header,
      Style itemStyle,
      IEnumerable subItems)
    {
      // ContentControl to wrap our header so that we can set global properties
      ContentControl headerContent = null;
      // A null header leaves the menu item with no header instead of an empty bold one.
      if (header != null)
      {
        headerContent = new ContentControl();
        headerContent.Content = header;
        TextBlock.SetFontWeight(headerContent, FontWeights.Bold);      //  Header font styling
      }

      var subMenu = new MenuItem();
      if (headerContent != null)
        subMenu.Header = headerContent;
      subMenu.ItemsSource = subItems;
      // A null command lets hovering open the submenu without running any action.
      subMenu.Command = null;

      // Set a custom style if one was provided
      if (itemStyle != null)
        subMenu.Style = itemStyle;

      // Use of [ItemContainerStyle] so that sub menus have a checkable style if the
      // parent menu's item container style is that
      subMenu.SetBinding(
        ItemsControl.ItemContainerStyleProperty,
        new Binding("ItemContainerStyle") { Source = This });

      return subMenu;
    }

    /// <summary>
    /// CoerceValueCallback callback for adding item limiting behavior to
    /// ItemsControl and derived classed with ItemsSource enumerable collections.
    /// To be used, like:
    ///  ItemsSource="{Binding Items, RelativeSource={RelativeSource Self}}"
    /// </summary>
    public static object CoerceItemsSourceValue(
     this ItemsControl This,
     object baseValue,
     int itemLimit,
     System.Func<IEnumerable, ItemsControl> extraElementProvider)
    {
      if (This == null || baseValue == null)
        return baseValue;

      // A negative limit turns limiting off and passes the value through. A limit of 0 moves every
      // item into the overflow element.
      int limit = itemLimit;
      if (limit < 0)
        return baseValue;

      // An already-wrapped collection is returned unchanged, so coercing again does not nest
      // wrappers.
      if (baseValue is LimitedItemsControlCollection)
        return baseValue;

      IEnumerable sourceItemsCollection;
      if ((sourceItemsCollection = baseValue as IEnumerable) != null)
      {
        // Each coercion creates a new wrapper that subscribes to the source. Nothing here disposes
        // the wrapper it replaces.
        return new LimitedItemsControlCollection(sourceItemsCollection, limit, extraElementProvider);
      }

      // A value that is not enumerable is returned as it is.
      return baseValue;
    }
  }

  /// <summary>
  /// Collection exposing at most a limited number of items of an underlying collection;
  /// the remaining items are moved into an extender element added as the last item.
  /// </summary>
  public class LimitedItemsControlCollection : ICollection, INotifyCollectionChanged, IDisposable
  {
    #region Private Fields
    private LimitedItemsControlCollection() { }
    private IEnumerable _internalCollection;
    private ItemsControl _extenderElement;
    private Func<IEnumerable, ItemsControl> _extenderElementCreator;
    private int _itemLimit = -1;

    private ArrayList _mainItems = new ArrayList();
    private ObservableCollection<object> _extendedItems = new ObservableCollection<object>();
    #endregion  // Private Fields

    public LimitedItemsControlCollection(IEnumerable internalCollection, int itemLimit, Func<IEnumerable, ItemsControl> extenderElementCreator)
    {
      _internalCollection = internalCollection;
      // The overflow element is created only once the item count goes past the limit.
      _extenderElement = null;      //  We don't need to create this yet
      _extenderElementCreator = extenderElementCreator;
      _itemLimit = itemLimit;

      var anotif = _internalCollection as INotifyCollectionChanged;
      if (anotif != null)
      {
        // A source that does not raise change notifications is only read once, at construction.
        anotif.CollectionChanged += OnInternalCollectionChanged;
      }
      CreateItems();
    }

    private void OnInternalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      CreateItems();
    }

    private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (CollectionChanged != null)
      {
        CollectionChanged(this, e);
      }
    }

    /// <summary>
    /// Any change to the source triggers a full rebuild: Reset, then one Add for each visible item.
    /// Changes are never applied one at a time.
    /// </summary>
    private void CreateItems()
    {
      // Rebuild all items from the underlying collection
      _mainItems.Clear();
      _extendedItems.Clear();
      // A new extender element is made on every rebuild. The old one still holds the cleared
      // overflow collection.
      _extenderElement = null;

      // Reset is raised before the refill so listeners drop their old items first.
      RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

      var _enum = _internalCollection.GetEnumerator();
      int icount = 0;
      while (_enum.MoveNext())
      {
        if (icount < _itemLimit)
        {
          _mainItems.Add(_enum.Current);
          RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                      _enum.Current));
          ++icount;
        }
        else
        {
          // The extender is added once, as the last visible item, so Count is limit + 1 whenever
          // items overflow. With a limit of 5 and 8 items, there are 5 items, then the extender
          // holding 3.
          if (_extenderElement == null)
          {
            _extenderElement = _extenderElementCreator.Invoke(_extendedItems);
            _mainItems.Add(_extenderElement);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _extenderElement));
          }
          // _extendedItems is observable, so the drop-down updates as it fills after the extender
          // exists.
          _extendedItems.Add(_enum.Current);
        }
      }
    }

    #region ICollection Members
    public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
    public void CopyTo(Array array, int index)
    {
      _mainItems.CopyTo(array, index);
    }

    /// <summary>
    /// Count includes the extender element whenever one is present.
    /// </summary>
    public int Count => _mainItems.Count;

    public bool IsSynchronized => _mainItems.IsSynchronized;

    public object SyncRoot => _mainItems.SyncRoot;
    #endregion  // ICollection Members

    #region IEnumerable Members
    public System.Collections.IEnumerator GetEnumerator()
    {
      return _mainItems.GetEnumerator();
    }
    #endregion IEnumerable Members

    #region IDisposable Members
    /// <remarks>Implements IDisposable to be used with a "using" code block</remarks>
    public void Dispose()
    {
      // Unsubscribing stops the source from calling into this collection and keeping it alive.
      var anotif = _internalCollection as INotifyCollectionChanged;
      if (anotif != null)
      {
        anotif.CollectionChanged -= OnInternalCollectionChanged;
      }
    }
    #endregion  // IDisposable Members
  }
}
