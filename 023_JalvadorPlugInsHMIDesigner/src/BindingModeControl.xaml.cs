/*
 * Holds an HMI binding mode in a dependency property that binds two-way by default, and lets menu
 * items set it. A menu click copies the clicked item's Tag into Mode and then raises
 * ModeChangedByUser, so listeners can tell a user's choice apart from a value that arrived through
 * data binding.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
  public partial class BindingModeControl : UserControl
  {
    public event EventHandler ModeChangedByUser;

    public static readonly DependencyProperty ModeProperty =
      DependencyProperty.Register("Mode", typeof(HMIBindingMode), typeof(BindingModeControl),
      new FrameworkPropertyMetadata(HMIBindingMode.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty AllowedModeProperty =
      DependencyProperty.Register("AllowedMode", typeof(HMIBindingMode), typeof(BindingModeControl),
      new PropertyMetadata(HMIBindingMode.None));

    public HMIBindingMode Mode
    {
      get => (HMIBindingMode)GetValue(ModeProperty);
      set => SetValue(ModeProperty, value);
    }

    public HMIBindingMode AllowedMode
    {
      get => (HMIBindingMode)GetValue(AllowedModeProperty);
      set => SetValue(AllowedModeProperty, value);
    }

    public BindingModeControl()
    { 
      InitializeComponent(); 
    }

    private void OnMode_Click(object sender, RoutedEventArgs e)
    {
      if (!(sender is MenuItem mi))
        return;
      // The cast throws if a MenuItem's Tag is null or not an HMIBindingMode. The event is raised
      // only after Mode is set, so handlers read the new value.
      Mode = (HMIBindingMode)mi.Tag;
      ModeChangedByUser?.Invoke(this, EventArgs.Empty);
    }
  }
}
