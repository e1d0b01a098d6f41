/*
 * Builds a motor data page with the library MotorData view in grid row 0. When the module has a
 * parameters component, a read-only editor for five motor rating parameters goes in row 1. If any
 * of those five is an advanced parameter and the module lacks high authority, it first tries to
 * put the drive into high authority, logging failures as warnings. A nested view model forwards
 * IsReady changes from the module state and unsubscribes when disposed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.ViewModels;
using Jalvador.DrivesLib.Views;
using Jalvador.PlugIns.ComboDrive.Models.Known;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views
{
  /// <summary>
  /// Interaction logic for MotorData.xaml
  /// </summary>
  public partial class MotorData : UserControl, IDisposable
  {
    #region properties
    /// <summary>
    /// Yields null once DataContext is cleared or replaced, which Dispose checks for.
    /// </summary>
    MotorDataViewModel Context { get { return DataContext as MotorDataViewModel; } }
    #endregion

    public MotorData(Component_MotorInfo model)
    {
      // The view model subscribes to module state events in its constructor, so Dispose must run
      // to release that subscription.
      MotorDataViewModel viewModel = new MotorDataViewModel(this, model);
      DataContext = viewModel;

      InitializeComponent();
      // Fully qualified because this class has the same name as the library view.
      Jalvador.DrivesLib.Views.MotorData data = new Jalvador.DrivesLib.Views.MotorData(model);
      data.Margin = new Thickness(DefaultSizes.MarginValue);
      Grid.SetRow(data, 0);
      __grid.Children.Add(data);

      Component_Parameters prmComponent = model.Module.GetComponent<Component_Parameters>();
      if ( prmComponent != null )
      {
        // The subset holds power, rated torque, rated current, rated speed and moment of inertia.
        Component_Parameters motorPrmsComponent = prmComponent.CreateSubSetEditor(new ushort[] { DX4Parameters.Instance.Motor_Power, DX4Parameters.Instance.Motor_Rated_Torque,
           DX4Parameters.Instance.Motor_Rated_Current, DX4Parameters.Instance.Motor_Rated_Speed, DX4Parameters.Instance.Motor_Moment_of_Inertia });

        // If the subset editor is null, row 1 is left empty and only the library view is shown.
        if ( motorPrmsComponent != null ) // Motor might be without parameters.
        {
          motorPrmsComponent.IsReadOnly = true;

          // Only the five subset parameters are checked; high authority is requested from the
          // drive's Component_Advanced, and only when the module state is not already high
          // authority.
          if ( motorPrmsComponent.Parameters.FirstOrDefault((p) => p.Info.isAdvancedParameter) != null )
            if ( !model.Module.State.IsHighAuthority )
            {
              Component_Advanced adv = model.Module.Drive.GetComponent<Component_Advanced>();
              if ( adv != null )
              {
                try
                {
                  // A failure here is logged and construction carries on, so the editor is still
                  // added.
                  adv.EnterHighAuthority(true);
                }
                catch (Exception ex)
                {
                  Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
              }
            }

          // Editing is already blocked through IsReadOnly on the component; these settings hide
          // the number, default and range columns and the description.
          ParameterEditor parameterEditor = new ParameterEditor(motorPrmsComponent, null)
          {
             HiddenColumns = new [] { "DisplayNO", "DisplayDefaultValue", "DisplayValueRange" }.Format(),
             DescriptionVisibility = Visibility.Collapsed,
             Margin = new Thickness(DefaultSizes.MarginValue),
             AlwaysShowAdvancedParameters = true
          };

          Grid.SetRow(parameterEditor, 1);
          __grid.Children.Add(parameterEditor);
        }
      }
    }

    /// <summary>
    /// IDisposable implementation.
    /// </summary>
    public void Dispose()
    {
      // The view model is disposed before the context is cleared, because clearing it first would
      // make Context return null.
      MotorDataViewModel viewModel = Context;
      if ( viewModel != null )
        viewModel.Dispose();
      DataContext = null;
    }

    /// <summary>
    /// Exposes the module, its state and a change-notifying IsReady for bindings.
    /// </summary>
    class MotorDataViewModel : NotifyPropertyChangedBase, IDisposable
    {
      private readonly Component_MotorInfo _model;
      private readonly FrameworkElement _control;

      public MotorDataViewModel(FrameworkElement control, Component_MotorInfo model)
      {
        _model = model;
        _control = control;

        // Dispose repeats these null checks, so it detaches only when a subscription could have
        // been made.
        if ( _model != null && _model.Module != null && _model.Module.State != null )
          _model.Module.State.PropertyChanged += State_PropertyChanged;
      }

      void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        // Only IsReady is forwarded; other state property changes raise nothing here.
        if ( e.PropertyName == "IsReady" )
          NotifyPropertyChanged("IsReady");
      }

      #region Public Properties

      /// <summary>
      /// These getters do no null checks; they assume the model, module and state exist.
      /// </summary>
      public IModuleState State { get { return _model.Module.State; } }
      public bool          IsReady { get { return State.IsReady; } }
      public Module        Motor { get { return _model.Module; } }

      #endregion

      /// <summary>
      /// IDisposable implementation.
      /// </summary>
      public void Dispose()
      {
        if ( _model != null && _model.Module != null && _model.Module.State != null )
          _model.Module.State.PropertyChanged -= State_PropertyChanged;
      }
    }
  }
}
