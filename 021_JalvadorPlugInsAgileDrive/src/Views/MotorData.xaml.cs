/*
 * Builds the motor data page for a Component_MotorInfo. It puts a general motor info panel on grid
 * row 0 and, when the module has a parameters component, a read-only editor for five rated motor
 * parameters on row 1. A nested view model serves as DataContext and re-raises the module state's
 * IsReady change so bindings refresh. It also starts the current offset, phasing and stator
 * resistance wizards, each on a new function model. Dispose detaches the view model from the
 * module state event and clears the DataContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.OnlineTuning;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;

using TaskDialogCommandButton = Pelrorix.Windows.Controls.TaskDialogCommandButton;
using Jalvador.PlugIns.AgileDrive.Models.Functions.CurrentOffsetMeasure;
using Jalvador.PlugIns.AgileDrive.Views.CurrentOffsetMeasure;
using Jalvador.PlugIns.AgileDrive.Models.Functions.Phasing;
using Jalvador.PlugIns.AgileDrive.Models.Functions.StatorResistanceCalculation;
using Jalvador.PlugIns.AgileDrive.Views.Phasing;
using Jalvador.PlugIns.AgileDrive.Views.StatorResistanceCalculation;
using Jalvador.PlugIns.AgileDrive.Models;
using Jalvador.PlugIns.AgileDrive.Views.LoadInertia;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;
using Jalvador.PlugIns.AgileDrive.Models.Tuning;

namespace Jalvador.PlugIns.AgileDrive.Views
  {
  /// <summary>
  /// Interaction logic for MotorData.xaml
  /// </summary>
  public partial class MotorData : UserControl, IDisposable
    {
    /// <summary>
    /// Tolerates a null model or module: State and Motor then return null and IsReady returns
    /// false.
    /// </summary>
    class MotorDataViewModel : NotifyPropertyChangedBase, IDisposable
      {
      private readonly Component_MotorInfo _model;
      private readonly FrameworkElement _control;

      public MotorDataViewModel(FrameworkElement control, Component_MotorInfo model)
        {
        _model = model;
        _control = control;
        // Subscribes only when a state object exists, and Dispose applies the same check before
        // unsubscribing, so the two stay paired.
        if (_model?.Module?.State != null)
          _model.Module.State.PropertyChanged += State_PropertyChanged;
        }

    private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        // Other state properties are ignored; only IsReady is re-raised under this view model's
        // own property name.
        if (e.PropertyName == nameof(IModuleState.IsReady))
          NotifyPropertyChanged(nameof(MotorDataViewModel.IsReady));
        }

    public IModuleState State => _model?.Module?.State;
    public bool IsReady => State?.IsReady ?? false;
    public Module Motor => _model?.Module;

    /// <summary>
    /// Each run builds a new CurrentOffsetMeasure around the module, so no function state carries
    /// over between runs; phasing and stator resistance work the same way.
    /// </summary>
    public void RunCurrentOffsetMeasure(FrameworkElement sender, IMainWindow window)
        {
        Views.CurrentOffsetMeasure.Wizard.Run(sender, new Models.Functions.CurrentOffsetMeasure.CurrentOffsetMeasure(_model.Module), window);
        }
      public void RunPhasing(FrameworkElement sender, IMainWindow window)
        {
        Views.Phasing.Wizard.Run(sender, new Models.Functions.Phasing.Phasing(_model.Module), window);
        }
      public void RunStatorResistance(FrameworkElement sender, IMainWindow window)
        {
        Views.StatorResistanceCalculation.Wizard.Run(sender, new Models.Functions.StatorResistanceCalculation.StatorResistanceCalculation(_model.Module), window);

        }

      #region IDisposable Members

      /// <summary>
      /// Removing the handler stops the module state, which can outlive this page, from holding the
      /// view model and calling into it.
      /// </summary>
      public void Dispose()
        {
        if (_model?.Module?.State != null)
          _model.Module.State.PropertyChanged -= State_PropertyChanged;
        }
      #endregion
      }

      #region ctors
      public MotorData(Component_MotorInfo model)
      {
        // The view model is already the DataContext when InitializeComponent builds the markup.
        MotorDataViewModel context = new MotorDataViewModel(this, model);
        DataContext = context;

      InitializeComponent();

      // The DrivesLib MotorData panel is a separate class that shows the motor information itself;
      // this page only hosts it.
      var motorInfoPanel = new Jalvador.DrivesLib.Views.MotorData(model);
      motorInfoPanel.Margin = new Thickness(DefaultSizes.MarginValue);
      Grid.SetRow(motorInfoPanel, 0);
      __grid.Children.Add(motorInfoPanel);



      // With no parameters component, only the info panel is shown.
      Component_Parameters parametersComponent = model.Module.GetComponent<Component_Parameters>();
      if (parametersComponent != null)
        {
        // Asks for a subset editor limited to these five parameter numbers, marked read-only.
        Component_Parameters parametersSubsetComponent = parametersComponent.CreateSubSetEditor(new ushort[] {
                                                  (ushort)DX5Parameters.Instance.Motor_Power,
                                                  (ushort)DX5Parameters.Instance.Motor_Rated_Torque,
                                                  (ushort)DX5Parameters.Instance.Motor_Rated_Current,
                                                  (ushort)DX5Parameters.Instance.Motor_Rated_Speed,
                                                  (ushort)DX5Parameters.Instance.Motor_Moment_of_Inertia,
                                                }, readOnly: true);

        if (parametersSubsetComponent != null)
          {
          // Temporary default read only
          parametersSubsetComponent.IsReadOnly = true;
          // If any of the five parameters is advanced and the module is not yet at high authority,
          // the drive's Component_Advanced is asked to enter it; if the drive has no such
          // component, nothing happens.
          if (parametersSubsetComponent.Parameters.FirstOrDefault(p => p.Info.isAdvancedParameter) != null && !model.Module.State.IsHighAuthority)
            {
            Component_Advanced advanced = ((Module)model.Module.Drive).GetComponent<Component_Advanced>();
            if (advanced != null)
              advanced.EnterHighAuthority();
            }

          // The number, default and range columns are hidden by passing their names as one
          // comma-separated string, and AlwaysShowAdvancedParameters is set so advanced entries
          // among the five are listed.
          var parameterView = new ParameterEditor(parametersSubsetComponent)
          {
            HiddenColumns = EnumerableToStringFormatter.Format(new string[] { "DisplayNO", "DisplayDefaultValue", "DisplayValueRange" }, ","),
            DescriptionVisibility = Visibility.Collapsed,
            Margin = new Thickness(DefaultSizes.MarginValue),
            AlwaysShowAdvancedParameters = true
          };

          Grid.SetRow(parameterView, 1);
          __grid.Children.Add(parameterView);
          }
        }
      }
      #endregion

    #region Event Handlers
      /// <summary>
      /// Passes the clicked element, or null when sender is not a FrameworkElement, together with
      /// the application main window.
      /// </summary>
      private void OnCurrentOffsetMeasure(object sender, RoutedEventArgs e)
        {
        Context.RunCurrentOffsetMeasure(sender as FrameworkElement, MPSingletons.MainWindow);
        }
      private void OnPhasing(object sender, RoutedEventArgs e)
        {
        Context.RunPhasing(sender as FrameworkElement, MPSingletons.MainWindow);
        }
      private void OnStatorResistance(object sender, RoutedEventArgs e)
        {
        Context.RunStatorResistance(sender as FrameworkElement, MPSingletons.MainWindow);
        }
    #endregion

    #region IDisposable Members
    public void Dispose()
      {
      MotorDataViewModel context = Context;
      if (context != null)
        context.Dispose();
      // Clearing the DataContext makes Context return null, so a second Dispose call does nothing.
      DataContext = null;
      }
    #endregion

    /// <summary>
    /// Returns null once the DataContext has been cleared or holds something else.
    /// </summary>
    private MotorDataViewModel Context => DataContext as MotorDataViewModel;
    }
  }
