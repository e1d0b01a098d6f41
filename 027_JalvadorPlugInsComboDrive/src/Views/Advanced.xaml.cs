/*
 * Hosts a view bound to an AdvancedViewModel built from a Component_Advanced model. A button click
 * opens a child dialog through the main window and hands it the same view model. Dispose clears
 * the data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.ViewModels;
using Jalvador.DrivesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views
{
  /// <summary>
  /// Interaction logic for Advanced.xaml
  /// </summary>
  public partial class Advanced : UserControl, IDisposable
  {
    #region private instance readonly fields
    readonly AdvancedViewModel _viewModel;
    readonly IMainWindow _mainWindow;
    #endregion

    public Advanced(Component_Advanced model, IMainWindow mw)
    {
      _mainWindow = mw;
      _viewModel = new AdvancedViewModel(model);
      // The view model is assigned before InitializeComponent, so the controls created there have
      // it from the start.
      DataContext = _viewModel;
      InitializeComponent();
    }

    void OnEnterHighAuthorityModeClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The dialog receives this view's own view model instance, so both work on the same
        // object.
        _mainWindow.ShowChildDialog(this, new EnableAdvancedModeWindow(_viewModel));
      }
      catch (Exception ex)
      {
        // Any exception from opening the dialog is reported with a localized error caption instead
        // of leaving the click handler.
        MPErrorReport.ReportError(this, Localizable.StrError, ex);
      }
    }

    /// <summary>
    /// IDisposable implementation.
    /// </summary>
    public void Dispose()
    {
      // Only detaches the view model; the view model itself is not disposed here.
      DataContext = null;
    }
  }
}
