/*
 * Builds the tuning page for a SolnoZoComponent_Tuning and embeds a Move panel whose view model is
 * built from the same component and view factory. A nested view model, set as DataContext,
 * re-raises the component's TuningMode change and the module state's IsReady and IsSON changes
 * under its own property names. It also forwards the Move panel's expanded and auto-hidden flags
 * to the component and opens the load inertia and tuning mode setup wizards. Its Dispose detaches
 * both event handlers and disposes the tuning context it created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.OnlineTuning;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.AgileDrive.Models;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;
using Jalvador.PlugIns.AgileDrive.Models.Tuning;
using Jalvador.PlugIns.AgileDrive.Views.LoadInertia;
using Jalvador.SharedLibrary;
using TaskDialogCommandButton = Pelrorix.Windows.Controls.TaskDialogCommandButton;

namespace Jalvador.PlugIns.AgileDrive.Views
  {
  /// <summary>
  /// Interaction logic for Tuning.xaml
  /// </summary>
  public partial class Tuning : UserControl
    {
    /// <summary>
    /// Owns the TuningContext it creates as ControlModeLoader and disposes it in Dispose.
    /// </summary>
    class TuningViewModel : NotifyPropertyChangedBase, IDisposable
      {
      private readonly SolnoZoComponent_Tuning _model;
      private readonly FrameworkElement _control;

      public TuningViewModel(FrameworkElement control, SolnoZoComponent_Tuning model)
        {
        _model = model;
        _control = control;
        ControlModeLoader = new TuningContext();

        if (_model != null)
          {
          // Subscribes to the component itself and, when present, to its module state; Dispose
          // removes both under the same checks.
          _model.PropertyChanged += Model_PropertyChanged;
          if (_model.Module?.State != null)
            _model.Module.State.PropertyChanged += State_PropertyChanged;
          }
        }

    private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        if (e.PropertyName == nameof(SolnoZoComponent_Tuning.TuningMode))
          NotifyPropertyChanged(nameof(TuningViewModel.TuningMode));
        }

    private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        if (e.PropertyName == nameof(IModuleState.IsReady))
          NotifyPropertyChanged(nameof(TuningViewModel.IsReady));
        else if (e.PropertyName == nameof(IModuleState.IsSON))
          NotifyPropertyChanged(nameof(TuningViewModel.IsSON));
        }

    public IModuleState State => _model?.Module?.State;
    /// <summary>
    /// Any exception from the component yields an empty string instead of reaching the binding.
    /// </summary>
    public string TuningMode { get { try { return _model.TuningMode; } catch (Exception) { return string.Empty; } } }

    public ITuningContext ControlModeLoader
        {
        get { return _controlModeLoader; }
        set
          {
          // Raises a notification only when the reference actually changes.
          if (_controlModeLoader != value)
            {
            _controlModeLoader = value;
            NotifyPropertyChanged(nameof(TuningViewModel.ControlModeLoader));
            }
          }
        }

    /// <summary>
    /// Kept in the view model, unlike the expanded and auto-hidden flags, which are stored on the
    /// component.
    /// </summary>
    public bool IsMovePanelVisible
        {
        get { return _isMovePanelVisible; }
        set
          {
          if (this._isMovePanelVisible != value)
            {
            _isMovePanelVisible = value;
            NotifyPropertyChanged(nameof(TuningViewModel.IsMovePanelVisible));
            }
          }
        }
    public bool IsMovePanelExapnded
        {
        get { return _model.IsMovePanelExapnded; }
        set
          {
          // Writes through to the component and notifies only on a real change;
          // IsMovePanelAutoHidden follows the same pattern.
          if (_model.IsMovePanelExapnded != value)
            {
            _model.IsMovePanelExapnded = value;
            NotifyPropertyChanged(nameof(TuningViewModel.IsMovePanelExapnded));
            }
          }
        }

    public bool IsMovePanelAutoHidden
        {
        get { return _model.IsMovePanelAutoHidden; }
        set
          {
          if (_model.IsMovePanelAutoHidden != value)
            {
            _model.IsMovePanelAutoHidden = value;
            NotifyPropertyChanged(nameof(TuningViewModel.IsMovePanelAutoHidden));
            }
          }
        }

    /// <summary>
    /// With no module state, both IsReady and IsSON report false.
    /// </summary>
    public bool IsReady => State?.IsReady ?? false;
    public bool IsSON => State?.IsSON ?? false;
    public Module Motor => _model.Module;

    /// <summary>
    /// Asks the component to create the load inertia function model and runs its wizard on it.
    /// </summary>
    public void RunLoadInertia(FrameworkElement sender, IMainWindow window)
        {
        LoadInertia.Wizard.Run(sender, _model.CreateLoadIertia(), window);
        }
      /// <summary>
      /// The tuning mode setup wizard comes from DrivesLib, but the component builds the function
      /// model it runs.
      /// </summary>
      public void RunSetupTuningMode(FrameworkElement sender, IMainWindow window)
        {
           Jalvador.DrivesLib.Views.SwitchTuningMode.Wizard.Run(sender, _model.CreateTuningModeSetup(), window);

        }

      #region IDisposable Members

      public void Dispose()
        {
        if (_model != null)
          {
          _model.PropertyChanged -= Model_PropertyChanged;
          if (_model.Module?.State != null)
            _model.Module.State.PropertyChanged -= State_PropertyChanged;
          }
        // The field is cleared before the old context is disposed, so ControlModeLoader already
        // reads null during disposal.
        var local = _controlModeLoader; 
        if (local !=null)
          {
          _controlModeLoader = null;
          local.Dispose();
          }
        }
      #endregion

      private ITuningContext _controlModeLoader;
      private bool _isMovePanelVisible;
      }

    /// <summary>
    /// The viewFactory is passed on only to the Move view model.
    /// </summary>
    public Tuning(SolnoZoComponent_Tuning model, IViewFactory viewFactory)
      {
        TuningViewModel context = new TuningViewModel(this, model);
        DataContext = context;
        InitializeComponent();

            Move.MoveViewModel moveViewModel = Move.MoveViewModel.CreateMoveViewModel(model, viewFactory);
            __movePanel.ViewModel = moveViewModel; // initialise so the Move panel know we are in tuning mode

            // Visibility is read once, after the panel has its view model; this code does not
            // update it later.
            context.IsMovePanelVisible = __movePanel.HasAnyVisibleContent;
            }

    #region Event Handlers
      private void OnLoadInertia(object sender, RoutedEventArgs e)
        {
        // Like the other handler, passes the clicked element or null plus the application main
        // window.
        Context.RunLoadInertia(sender as FrameworkElement, MPSingletons.MainWindow);
        }
      private void OnSetupTuningModeClick(object sender, RoutedEventArgs e)
        {
        Context.RunSetupTuningMode(sender as FrameworkElement, MPSingletons.MainWindow);
        }
    #endregion

    #region private - return current viewModel
    /// <summary>
    /// Returns null when the DataContext is not a TuningViewModel.
    /// </summary>
    private TuningViewModel Context => DataContext as TuningViewModel;
    #endregion
    }
  }
