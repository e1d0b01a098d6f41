/*
 * This is the tuning page of a drive. A private view model wraps the tuning component and the
 * module state and passes selected property-change notifications on so bindings refresh. The view
 * model also launches the auto-tuning, inertia detection and tuning-mode setup wizards, and opens
 * the online tuning tool window. The constructor attaches a move panel view model and shows the
 * panel only when it has visible content. Dispose saves drive settings, disposes the child views
 * and the view model, then clears DataContext.
 */
using Pelrorix.Windows;
using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Themes;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.OnlineTuning;
using Jalvador.DrivesLib.Views.SwitchTuningMode;
using Jalvador.DrivesLib.Views.Tools;
using Jalvador.PlugIns.ComboDrive.Views.AutoTuning;
using Jalvador.PlugIns.ComboDrive.Views.LoadInertia;
using Jalvador.PlugIns.ComboDrive.Models;
using Jalvador.PlugIns.ComboDrive.Models.Tuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views
{
    public partial class Tuning : System.Windows.Controls.UserControl, IDisposable
    {
        #region Inner type: TuningViewModel

        /// <summary>
        /// The view model owns a tuning context and two event subscriptions. All three are released
        /// in Dispose.
        /// </summary>
        private class TuningViewModel : NotifyPropertyChangedBase, IDisposable
        {
            #region Fields

            private readonly RalvaToComponent_Tuning _model;
            private readonly FrameworkElement _control;
            /// <summary>
            /// Created in the constructor and disposed in Dispose. Outside code should not dispose
            /// it.
            /// </summary>
            private ITuningContext _controlModeLoader;
            /// <summary>
            /// This value is not stored in the model. The owning control sets it from the move
            /// panel's content.
            /// </summary>
            private bool _isMovePanelVisible;

            #endregion

            #region Public properties

            /// <summary>
            /// Raises a change notification only when a different instance is assigned.
            /// </summary>
            public ITuningContext ControlModeLoader
            {
                get
                {
                    return _controlModeLoader;
                }

                set
                {
                    if (_controlModeLoader != value)
                    {
                        _controlModeLoader = value;
                        NotifyPropertyChanged(nameof(ControlModeLoader));
                    }
                }
            }

            #endregion

            #region Constructor

            public TuningViewModel(FrameworkElement control, RalvaToComponent_Tuning model)
            {
                _model = model;
                _control = control;
                // The tuning context is built from the model's poll timeout, so monitor polling
                // follows the model's setting.
                ControlModeLoader = new TuningContext(model.PollMonitorTimeoutMs);

                if (_model != null)
                {
                    // This handler must be removed in Dispose, or the model keeps the view model
                    // alive.
                    _model.PropertyChanged += OnModelPropertyChanged;
                }

                // The state handler is attached only if the module and its state exist at
                // construction. A state assigned later is not observed.
                if (_model?.Module?.State != null)
                {
                    _model.Module.State.PropertyChanged += State_PropertyChanged;
                }
            }

            private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Only TuningMode is forwarded, so a binding to the view model's TuningMode
                // refreshes when the model changes.
                if (e.PropertyName == nameof(RalvaToComponent_Tuning.TuningMode))
                {
                    NotifyPropertyChanged(e.PropertyName);
                }
            }

            private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // IsSON, IsReady and IsDisabled are forwarded under the same names as the view
                // model's properties, so bindings to those properties refresh.
                if (e.PropertyName == nameof(IModuleState.IsSON) || e.PropertyName == nameof(IModuleState.IsReady) || e.PropertyName == nameof(IModuleState.AlarmState) || e.PropertyName == nameof(IModuleState.IsDisabled))
                {
                    // Raises the state property name as is; an AlarmState change also announces
                    // HasAlarm.
                    NotifyPropertyChanged(e.PropertyName);
                    if (e.PropertyName == nameof(IModuleState.AlarmState))
                    {
                        NotifyPropertyChanged(nameof(HasAlarm));
                    }
                }
            }

            #endregion

            #region Public members

            public IModuleState State
            {
                get
                {
                    return _model?.Module?.State;
                }
            }

            public bool IsMovePanelVisible
            {
                get
                {
                    return _isMovePanelVisible;
                }

                set
                {
                    if (_isMovePanelVisible != value)
                    {
                        _isMovePanelVisible = value;
                        NotifyPropertyChanged(nameof(IsMovePanelVisible));
                    }
                }
            }

            /// <summary>
            /// The value is stored on the model rather than in this view model, so the expanded
            /// state is kept by the model across view instances.
            /// </summary>
            public bool IsMovePanelExapnded
            {
                get
                {
                    return _model.IsMovePanelExapnded;
                }

                set
                {
                    if (_model.IsMovePanelExapnded != value)
                    {
                        _model.IsMovePanelExapnded = value;
                        NotifyPropertyChanged(nameof(IsMovePanelExapnded));
                    }
                }
            }

            public bool IsMovePanelAutoHidden
            {
                get
                {
                    return _model.IsMovePanelAutoHidden;
                }

                set
                {
                    if (_model.IsMovePanelAutoHidden != value)
                    {
                        _model.IsMovePanelAutoHidden = value;
                        NotifyPropertyChanged(nameof(IsMovePanelAutoHidden));
                    }
                }
            }

            public string TuningMode
            {
                get
                {
                    return _model?.TuningMode;
                }
            }

            public bool IsSON
            {
                get
                {
                    // When no state is available, the view reports the drive as not servo-on.
                    return State?.IsSON ?? false;
                }
            }

            public bool IsReady
            {
                get
                {
                    return State?.IsReady ?? false;
                }
            }

            public bool IsDisabled
            {
                get
                {
                    // When no state is available, the view treats the drive as disabled.
                    return State?.IsDisabled ?? true;
                }
            }

            public bool HasAlarm
            {
                get
                {
                    // The lifted comparison makes a missing state give false. An AlarmState of 0
                    // gives false and any positive value gives true.
                    return State?.AlarmState > 0;
                }
            }

            public Module Motor
            {
                get
                {
                    return _model.Module;
                }
            }
            #endregion Public properties
            #region Public methods

            public void RunAutoTuningTool(FrameworkElement sender, IMainWindow window)
            {
                // Each launch asks the model for a new function object, so every run of a wizard
                // starts fresh.
                Jalvador.PlugIns.ComboDrive.Views.AutoTuning.Wizard.Run(sender, _model.CreateAutoTuning(sender), window);
            }

            public void RunOnlineTuningTool(IMainWindow window)
            {
                // The tool window is found by a reference name built from the drive's control
                // address, so each drive gets its own online tuning window.
                window.OpenToolWindow(OnlineTuningControlToolFactory_EtherCAT.Instance.CreateRefName(_model.Module.Drive.CtlAddress()));
            }

            public void RunInertiaDetection(FrameworkElement sender, IMainWindow window)
            {
                Jalvador.PlugIns.ComboDrive.Views.LoadInertia.Wizard.Run(sender, _model.CreateInertiaDetection(), window);
            }

            public void RunSetupTuningMode(FrameworkElement sender, IMainWindow window)
            {
                Jalvador.DrivesLib.Views.SwitchTuningMode.Wizard.Run(sender, _model.CreateTuningModeSetup(), window);
            }

            public bool CanOpenOnlineTuningTool
            {
                get
                {
                    return OnlineTuningControlToolFactory_EtherCAT.Instance.CanOpen;
                }
            }

            #endregion Public methods
            #region Disposable

            /// <summary>
            /// Unsubscribes from the model and state first, then releases the tuning context.
            /// </summary>
            public void Dispose()
            {

                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }

                if (_model?.Module?.State != null)
                {
                    _model.Module.State.PropertyChanged -= State_PropertyChanged;
                }

                // The field is cleared before the context is disposed, so ControlModeLoader reads
                // null from then on.
                var controlModeLoader = _controlModeLoader;
                if (controlModeLoader != null)
                {
                    _controlModeLoader = null;
                    controlModeLoader.Dispose();
                }
            }
            #endregion Disposable
        }

        #endregion

        #region Constructor

        public Tuning(RalvaToComponent_Tuning model, IViewFactory viewFactory)
        {
            // DataContext is set before InitializeComponent so the XAML bindings find the view
            // model as soon as they load.
            TuningViewModel tuningViewModel = new TuningViewModel(this, model);
            DataContext = tuningViewModel;
            InitializeComponent();

            // The move view model is created with the same model and view factory. Panel
            // visibility is taken once, after the view model is assigned.
            Jalvador.DrivesLib.Views.Move.MoveViewModel moveViewModel = Jalvador.DrivesLib.Views.Move.MoveViewModel.CreateMoveViewModel(model, viewFactory);
            this.__movePanel.ViewModel = moveViewModel;
            tuningViewModel.IsMovePanelVisible = this.__movePanel.HasAnyVisibleContent;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns null once Dispose has cleared DataContext, or if DataContext holds a different
        /// type.
        /// </summary>
        private TuningViewModel Context
        {
            get
            {
                return DataContext as TuningViewModel;
            }
        }

        #endregion

        /// <summary>
        /// If starting the wizard fails, the error is reported with a localized message instead of
        /// being thrown to the UI.
        /// </summary>
        private void OnAutoTuningToolClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Context.RunAutoTuningTool(sender as FrameworkElement, MPSingletons.MainWindow);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, Localizable.StrCanNotStartAutoTuningTool, ex);
            }
        }

        private void OnOnlineTuningToolClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Context.RunOnlineTuningTool(MPSingletons.MainWindow);
        }

        /// <summary>
        /// Failures are reported the same way as for auto-tuning.
        /// </summary>
        private void OnInertiaDetectionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Context.RunInertiaDetection(sender as FrameworkElement, MPSingletons.MainWindow);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, Localizable.StrCanNotStartInertiaDetection, ex);
            }
        }

        private void OnSetupTuningModeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Context.RunSetupTuningMode(sender as FrameworkElement, MPSingletons.MainWindow);
        }

        /// <summary>
        /// Saves the drive settings first, then disposes the move panel and the inner view. After
        /// that it disposes the view model and detaches it.
        /// </summary>
        public void Dispose()
        {
            Jalvador.PlugIns.ComboDrive.Properties.DriveSettings.Default.Save();
            if (__movePanel != null)
            {
                __movePanel.Dispose();
            }
            __view.Dispose();
            var tuningViewModel = this.DataContext as TuningViewModel;
            if (tuningViewModel != null)
            {
                tuningViewModel.Dispose();
            }

            // Clearing DataContext drops the bindings' reference to the disposed view model.
            this.DataContext = null;
        }
    }

}
