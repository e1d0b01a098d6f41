/*
 * Shows a Component_Info model through a small private wrapper. A refresh click asks the model to
 * update once, and Dispose clears the data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;

namespace Jalvador.PlugIns.ComboDrive.Views
{
  /// <summary>
  /// Interaction logic for Info.xaml
  /// </summary>
  public partial class Info : UserControl, IDisposable
  {
    public Info(Component_Info model)
    {
      DataContext = new InfoViewModel(model);
      InitializeComponent();
    }

    void OnRefreshInfoClick(object sender, RoutedEventArgs e)
    {
      // Every exception is swallowed, including the null reference raised when DataContext was
      // already cleared by Dispose; the user sees no error.
      try
      {
        (DataContext as InfoViewModel).Model.UpdateOnce();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// IDisposable implementation.
    /// </summary>
    public void Dispose()
    {
      DataContext = null;
    }

    /// <summary>
    /// Wraps the model so the XAML can bind through the Model property.
    /// </summary>
    private class InfoViewModel
    {
      private Component_Info _model;

      public InfoViewModel(Component_Info model)
      {
        _model = model;
      }

      public Component_Info Model { get { return _model; } }
    }
  }
}
