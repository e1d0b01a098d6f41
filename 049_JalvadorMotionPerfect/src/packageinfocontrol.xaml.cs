using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.MotionPerfect.GroupsAndPackages;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PackageInfoControl.xaml
  /// </summary>
  public partial class PackageInfoControl : UserControl
  {
    #region constructor

    public PackageInfoControl()
    {
      InitializeComponent();
    }
    #endregion

    #region override

    /// <summary>
    /// Runs on every change to PackageVersions, including when a reused control is handed another
    /// package's list.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      if (e.Property == PackageVersionsProperty)
      {
        // Setting SelectedIndex moves the ComboBox selection. The two-way SelectedItem binding
        // writes SelectedPackage back, and SelectionChanged raises PackageVersionChanged.
        Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate
        {
          // When we re-use a PackageInfoControl to show info about another package,
          // we re-set the PackageVersions and want to ensure we select the first one.
          // We do this on the dispatcher and park it at DataBind - right before we get to the Render step.
          // This is because we want to let WPF do its (1) data binding stuff.
          // So we can do our work (2), and then let WPF do its (3) rendering stuff.
          //
          // If we don't park it somewhere to execute, it will run _before_ the WPF data binding step.
          __packagesById.SelectedIndex = 0;
        }));
      }
    }
    #endregion

    #region dependency properties

    /// <summary>
    /// None of these registrations give metadata, so the defaults are null for references and false
    /// for the flags.
    /// </summary>
    static readonly Type _myType = typeof(PackageInfoControl);

    public static readonly DependencyProperty SelectedPackageProperty =
      DependencyProperty.Register("SelectedPackage", typeof(PackageUIEntry), _myType);

    public static readonly DependencyProperty ShowSingleVersionProperty =
      DependencyProperty.Register("ShowSingleVersion", typeof(bool), _myType);

    public static readonly DependencyProperty PackageVersionsProperty =
      DependencyProperty.Register("PackageVersions", typeof(ICollection), _myType);

    public static readonly DependencyProperty PackageInProjectProperty =
      DependencyProperty.Register("PackageInProject", typeof(ItemGroupPackage), _myType);

    public static readonly DependencyProperty DisablePackageInProjectProperty =
      DependencyProperty.Register("DisablePackageInProject", typeof(bool), _myType);

    /// <summary>
    /// Raised on every ComboBox selection change, including the deferred reset to the first
    /// version.
    /// </summary>
    public event EventHandler PackageVersionChanged;
    #endregion

    #region NON-DEPENDENCY properties

    public PackageUIEntry SelectedPackage
    {
      get { return (PackageUIEntry)GetValue(SelectedPackageProperty); }
      set { SetValue(SelectedPackageProperty, value); }
    }

    public bool ShowSingleVersion
    {
      get { return (bool)GetValue(ShowSingleVersionProperty); }
      set { SetValue(ShowSingleVersionProperty, value); }
    }

    public ICollection PackageVersions
    {
      get { return (ICollection)GetValue(PackageVersionsProperty); }
      set { SetValue(PackageVersionsProperty, value); }
    }

    /// <summary>
    /// Gets or sets the package in the project - just useful for display purposes.
    /// </summary>
    public ItemGroupPackage PackageInProject
    {
      get { return (ItemGroupPackage)GetValue(PackageInProjectProperty); }
      set { SetValue(PackageInProjectProperty, value); }
    }

    void RaisePackageVersionChanged()
    {
      // Copying the delegate first means a handler removed between the null check and the call
      // cannot cause a null call.
      EventHandler handler = PackageVersionChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public bool DisablePackageInProject
    {
      get { return (bool)GetValue(DisablePackageInProjectProperty); }
      set { SetValue(DisablePackageInProjectProperty, value); }
    }
    #endregion

    #region event callbacks

    #region package version changed callback

    private void OnPackageVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      RaisePackageVersionChanged();
    }
    #endregion

    #endregion
  }
}
