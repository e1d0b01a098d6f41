using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.PredefinedObjects;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// A custom control used to display two settings:
  /// 1. A group filter for the PKG items: View all, user-only, standard-only
  /// 2. A list of tags that will filter out PKG/NGR items when they are checked.
  /// </summary>
  public partial class GlobalItemFilterControl : Border
  {
    #region constructor

    public GlobalItemFilterControl()
    {
      InitializeComponent();
    }

    #endregion

    /// <summary>
    /// Enumerates the 3 possible settings for the selected group.
    /// </summary>
    public enum Group
    {
      All,
      UserOnly,
      StandardOnly,
    };

    #region AllTags property

    /// <summary>
    /// Gets or sets the tags available for filtering.
    /// </summary>
    public ObservableCollection<Tag> AllTags
    {
      get { return (ObservableCollection<Tag>)GetValue(AllTagsProperty); }
      set { SetValue(AllTagsProperty, value); }
    }

    /// <summary>
    /// Defaults to null, which leaves the tag list in the template empty until a collection is
    /// assigned.
    /// </summary>
    public static readonly DependencyProperty AllTagsProperty =
        DependencyProperty.Register("AllTags", typeof(ObservableCollection<Tag>), typeof(GlobalItemFilterControl), new PropertyMetadata(null));

    #endregion

    #region TagsTitle property

    /// <summary>
    /// Gets or sets the title shown above the tags.
    /// </summary>
    public object TagsTitle
    {
      get { return GetValue(TagsTitleProperty); }
      set { SetValue(TagsTitleProperty, value); }
    }

    public static readonly DependencyProperty TagsTitleProperty =
        DependencyProperty.Register("TagsTitle", typeof(object), typeof(GlobalItemFilterControl), new PropertyMetadata(null));

    #endregion

    #region SelectedGroup property

    /// <summary>
    /// Gets or sets the selected group that will be used to filter the list of predefined objects available.
    /// </summary>
    public Group SelectedGroup
    {
      get { return (Group)GetValue(SelectedGroupProperty); }
      set { SetValue(SelectedGroupProperty, value); }
    }

    public event EventHandler SelectedGroupChanged;
    
    public static readonly DependencyProperty SelectedGroupProperty =
        DependencyProperty.Register("SelectedGroup", typeof(Group), typeof(GlobalItemFilterControl),
        new PropertyMetadata(Group.All, new PropertyChangedCallback(OnSelectedGroupChanged)));

    /// <summary>
    /// Runs only when the value actually changes, so clicking the radio button that is already
    /// selected raises no event. It also runs for bindings and code that set SelectedGroup, not
    /// just for clicks.
    /// </summary>
    static void OnSelectedGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      GlobalItemFilterControl control = (GlobalItemFilterControl)d;
      if (control.SelectedGroupChanged != null)
      {
        control.SelectedGroupChanged(control, EventArgs.Empty);
      }
    }

    private void OnViewAllButton_Click(object sender, RoutedEventArgs e)
    {
      // The three buttons set the group directly; the change callback above raises
      // SelectedGroupChanged for them.
      SelectedGroup = Group.All;
    }

    private void OnViewStandardButton_Click(object sender, RoutedEventArgs e)
    {
      SelectedGroup = Group.StandardOnly;
    }

    private void OnViewUserButton_Click(object sender, RoutedEventArgs e)
    {
      SelectedGroup = Group.UserOnly;
    }
    #endregion

    #region Hint property

    /// <summary>
    /// Gets or sets the hint to be displayed in the header on how to use the control.
    /// </summary>
    public string Hint
    {
      get { return (string)GetValue(HintProperty); }
      set { SetValue(HintProperty, value); }
    }

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register("Hint", typeof(string), typeof(GlobalItemFilterControl), new PropertyMetadata(null));

    #endregion

    #region Tag Filter handling

    /// <summary>
    /// Wired in XAML to both Checked and Unchecked, and deliberately left empty.
    /// </summary>
    private void OnTagChecked(object sender, RoutedEventArgs e)
    {
      // Do nothing. We're using OnTagClicked below to raise the SelectedTagsChanged.
    }

    public event EventHandler SelectedTagsChanged;

    /// <summary>
    /// Click is raised only when the user toggles a checkbox, so changes to IsChecked made in code
    /// do not raise SelectedTagsChanged. The event carries no tag list.
    /// </summary>
    private void OnTagClicked(object sender, RoutedEventArgs e)
    {
      if (SelectedTagsChanged != null)
        SelectedTagsChanged(this, EventArgs.Empty);
    }

    #endregion
  }
}
