/*
 * Shows a list of Item rows in a dialog, lets the user pick one or more, and closes with
 * DialogResult true on OK or on a double-click. What counts as selected is each Item's own
 * IsSelected flag, and HasSelection mirrors whether any flag is set. OK does nothing while
 * HasSelection is false unless AllowNoSelection is true. In check-box mode, chosen by the
 * two-argument constructor, the row check boxes and a tri-state "all" box drive the flags, and two
 * reentrancy flags stop their handlers from reacting to their own writes. Otherwise list box
 * selection changes recompute HasSelection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for SelectExistingItemWnd.xaml
  /// </summary>
  public partial class SelectExistingItemWnd : Jalvador.Themes.TWindow, System.ComponentModel.INotifyPropertyChanged, IHelp
  {
    /// <summary>
    /// Defaults to false. OnListSelectionChanged updates it in plain mode, and UpdateHasSelected
    /// updates it in check-box mode and at construction.
    /// </summary>
    public static readonly DependencyProperty HasSelectionProperty = DependencyProperty.Register("HasSelection", typeof(bool), typeof(SelectExistingItemWnd), new PropertyMetadata(Jalvador.BaseLib.BoxedBool.False));

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Copies the handler to a local first, so an unsubscribe between the null test and the call
    /// cannot cause a null invocation.
    /// </summary>
    protected virtual void NotifyPropertyChanged(string propertyName)
    {
      var propertyChanged = PropertyChanged;
      if (propertyChanged != null)
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #region IHelp implementation
    public string HelpKeyword
    {
      get { return "MotionPerfect"; }
    }
    #endregion

    /// <summary>
    /// True only when the two-argument constructor is used. It moves HasSelection tracking from
    /// list selection events to check-box events.
    /// </summary>
    private bool _checkBoxSelection = false;

    /// <summary>
    /// Every public constructor funnels into this one. InitializeComponent must run before the
    /// named controls are touched.
    /// </summary>
    private SelectExistingItemWnd(ObservableCollection<Item> items, SelectionMode selectionMode, object topNote, bool checkBoxSelection)
    {
      _checkBoxSelection = checkBoxSelection;
      this.Loaded += (sender, e) =>
      {
        this.HideMinimizeAndMaximizeButtons();
      };

      this.InitializeComponent();
      __list.ItemsSource = items;
      __list.SelectionMode = selectionMode;
      // A null note collapses the note area, and any other object becomes its content.
      if (topNote == null)
      {
        __topNote.Visibility = Visibility.Collapsed;
      }
      else
      {
        __topNote.Content = topNote;
        __topNote.Visibility = Visibility.Visible;
      }
      __list.SelectionChanged += OnListSelectionChanged;
      // With exactly one enabled item, that item starts selected and OK gets keyboard focus. With
      // one disabled item, or two or more items, nothing is preselected. The focus call is queued
      // on the dispatcher rather than made while the constructor is still running.
      if (items != null && items.Count == 1)
      {
        var item = items.First();
        if(item.IsEnabled)
        {
          item.IsSelected = true;
          Dispatcher.BeginInvoke(new Action(() =>
          {
            Keyboard.Focus(__buttonOK);
          }));
        }
      }
      // Items passed in with IsSelected already true count toward HasSelection and the all box
      // from the start.
      UpdateHasSelected();
    }

    public SelectExistingItemWnd(ObservableCollection<Item> items, SelectionMode selectionMode, object topNote) :
      this(items, selectionMode, topNote, false)
    {
    }

    /// <summary>
    /// Extended mode lets several rows be highlighted, so that OnItemCheckChanged can toggle them
    /// as a group.
    /// </summary>
    public SelectExistingItemWnd(ObservableCollection<Item> items, object topNote) :
      this(items, SelectionMode.Extended, topNote, true)
    {
    }


    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // In check-box mode UpdateHasSelected owns HasSelection, so this handler leaves it alone.
      // The compare before the set skips redundant property writes.
      if(!_checkBoxSelection)
      {
        bool hasSelection = Selected.Any();
        if (hasSelection != this.HasSelection)
          this.HasSelection = hasSelection;
      }
    }

    public bool HasSelection
    {
      get { return (bool)GetValue(HasSelectionProperty); }
      set { SetValue(HasSelectionProperty, value); }
    }

    private void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      // The click is ignored silently, and the dialog stays open.
      if (!AllowNoSelection && !HasSelection)
        return;

      DialogResult = true;
      this.Close();
    }

    public System.Windows.Controls.Button ButtonOK
    {
      get { return __buttonOK; }
    }

    public System.Windows.Controls.Button ButtonCancel
    {
      get { return __buttonCancel; }
    }

    public bool CheckBoxSelection
    {
      get { return _checkBoxSelection; }
    }

    public static readonly DependencyProperty AllowNoSelectionProperty = DependencyProperty.Register("AllowNoSelection", typeof(bool), typeof(SelectExistingItemWnd), new PropertyMetadata(Jalvador.BaseLib.BoxedBool.False));
    public bool AllowNoSelection
    {
      get { return (bool)GetValue(AllowNoSelectionProperty); }
      set { SetValue(AllowNoSelectionProperty, value); }
    }

    /// <summary>
    /// Returns null when there is no ItemsSource. Otherwise it returns a deferred query, so each
    /// enumeration reflects the flags at that moment, and objects that are not Item are skipped.
    /// </summary>
    public IEnumerable<Item> Selected
    {
      get
      {
        if (__list.ItemsSource == null)
          return null;

        return (from item in __list.ItemsSource.OfType<Item>()
                where item.IsSelected
                select item);
      }
    }

    /// <summary>
    /// The getter returns the first selected item, or null. The setter uses reference equality to
    /// leave only the given item selected and clear every other one, so null clears all.
    /// </summary>
    public Item SelectedItem
    {
      get { return __list.ItemsSource.OfType<Item>().FirstOrDefault(x => x.IsSelected); }
      set { foreach (Item item in __list.ItemsSource.OfType<Item>()) item.IsSelected = (object)item == (object)value; }
    }

    public void FocusList()
    {
      __list.Focus();
    }

    /// <summary>
    /// Accepts only when the list box has a highlighted row. That row is flagged as selected before
    /// closing, and AllowNoSelection is not consulted.
    /// </summary>
    private void ListBox_MouseDblClick(object sender, MouseButtonEventArgs e)
    {
      if (__list.SelectedItem != null)
      {
        if (__list.SelectedItem != null)
          ((Item)__list.SelectedItem).IsSelected = true;
        DialogResult = true;
        this.Close();
      }
    }

    /// <summary>
    /// A null image or null text collapses that part of the button. An empty tooltip keeps any
    /// existing tooltip. Each call with an action adds another Click handler, so two calls run both
    /// actions on one click.
    /// </summary>
    public void EnableNewButton(ResourceKey imageKey, string text, string tooltip, Action onClickAction)
    {
      if (imageKey != null)
      {
        ImageHelper.SetSourceResourceKey(__btnNew_Image, imageKey);
        __btnNew_Image.Visibility = Visibility.Visible;
      }
      else
        __btnNew_Image.Visibility = Visibility.Collapsed;
      if (text != null)
      {
        __btnNew_Text.Text = text;
        __btnNew_Text.Visibility = Visibility.Visible;
      }
      else
        __btnNew_Text.Visibility = Visibility.Collapsed;
      if (!String.IsNullOrEmpty(tooltip))
        __btnNew.ToolTip = tooltip;
      if (onClickAction != null)
        __btnNew.Click += (s, a) => { onClickAction(); };

      __btnNew.Visibility = Visibility.Visible;
    }

    private void OnItemCheckChanged(object sender, RoutedEventArgs e)
    {
      // Returns at once for nested calls while the group update below runs.
      if (_inOnItemCheckChanged)
        return;
      if (_checkBoxSelection)
      {
        try
        {
          _inOnItemCheckChanged = true;
          // Is the item that has changed in the list of selected items
          Item item = sender.GetDataContext<Item>();
          // Suppose three rows are highlighted and one of them is checked: all three become
          // checked. Checking a row outside the highlighted set changes only that row.
          if (item != null && __list.SelectedItems.Contains(item))
          {
            bool isSelectedState = item.IsSelected;
            // If so, all the selected items are updated to have the same state
            foreach (Item other in __list.SelectedItems.OfType<Item>())
              other.IsSelected = isSelectedState;
          }
          UpdateHasSelected();
        }
        finally
        {
          _inOnItemCheckChanged = false;
        }
      }
    }

    /// <summary>
    /// Examples: with 2 of 5 items selected, HasSelection becomes true and the all box becomes
    /// indeterminate (null). With 5 of 5 it is checked, and with 0 of 5, or an empty list, it is
    /// unchecked.
    /// </summary>
    private void UpdateHasSelected()
    {
      int count = 0;
      int nonSelectedCount = 0;
      // The has selected state is if any one item is checked
      foreach (Item item in __list.ItemsSource.OfType<Item>())
      {
        if (item.IsSelected)
          count++;
        else
          nonSelectedCount++;
      }
      bool hasSelection = count > 0;
      if (HasSelection != hasSelection)
        HasSelection = hasSelection;
      try
      {
        // Raising this flag makes CheckBoxAllCheckChanged ignore the change that this method
        // causes.
        _inCheckBoxAllCheckChanged = true;
        if (count > 0 && nonSelectedCount > 0)
        {
          __checkBoxAll.IsChecked = null;
        }
        else
        {
          __checkBoxAll.IsChecked = count > 0;
        }
      }
      finally
      {
        _inCheckBoxAllCheckChanged = false;
      }
    }

    private bool _inOnItemCheckChanged = false;
    private bool _inCheckBoxAllCheckChanged = false;

    /// <summary>
    /// Applies one state to every item, then forces the box to that state so it never stays
    /// indeterminate. HasSelection is not recomputed here.
    /// </summary>
    private void CheckBoxAllCheckChanged(object sender, RoutedEventArgs e)
    {
      if (_inCheckBoxAllCheckChanged)
        return;
      try
      {
        _inCheckBoxAllCheckChanged = true;
        var checkBox = sender as CheckBox;
        if(checkBox != null)
        {
          // An indeterminate (null) state counts as checked, so every item becomes selected.
          bool isSelectedState = checkBox.IsChecked != false;
          foreach (Item item in __list.ItemsSource.OfType<Item>())
          {
            item.IsSelected = isSelectedState;
          }
          checkBox.IsChecked = isSelectedState;
        }
      }
      finally
      {
        _inCheckBoxAllCheckChanged = false;
      }
    }

    /// <summary>
    /// Only IsEnabled and IsSelected raise change notifications; the other properties are plain
    /// auto-properties.
    /// </summary>
    public class Item : Jalvador.BaseLib.NotifyPropertyChangedBase
    {
      public string Name { get; set; }
      public ResourceKey ImageKey { get; set; }
      public object Element { get; set; }
      public string Comment { get; set; }
      public object Tag { get; set; }

      private bool _isEnabled;
      public bool IsEnabled
      {
        get
        {
          return _isEnabled;
        }
        set
        {
          if (_isEnabled != value)
          {
            _isEnabled = value;
            NotifyPropertyChanged("IsEnabled");
          }
        }
      }

      private bool _isSelected = false;
      public bool IsSelected
      {
        get { return _isSelected; }
        set
        {
          // Notifies only on a real change, so setting the same value raises no event.
          if (_isSelected != value)
          {
            _isSelected = value;
            NotifyPropertyChanged("IsSelected");
          }
        }
      }
    }
  }
}
