/*
 * User control for a PJog motion component. Two routed commands toggle servo enable and start or
 * stop a move. One or two parameter editors show the component's parameter sets. View models are
 * shared per Component_PJog through a static list and an owner map, so several views of one
 * component reuse one instance, and a view's Dispose only removes that view until the last owner
 * is gone. The view model turns component, module-state and drive changes into UI properties,
 * stops motion on drive errors, disconnection or alarms, and works out its read-only flag and
 * tooltip in actions queued on an AsyncActionHelper, which hands each action a communications
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ComponentModels = Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for PJog.xaml
    /// </summary>
    public partial class PJog : System.Windows.Controls.UserControl, IDisposable
    {
        public static readonly RoutedUICommand Cmd_EnableMotor = new RoutedUICommand(Properties.Localizable.StrMotorEnable, "Cmd_EnableMotor", typeof(PJog));
        public static readonly RoutedUICommand Cmd_StartMove = new RoutedUICommand(Properties.Localizable.StrStartMove, "Cmd_StartMove", typeof(PJog));

        PJogViewModel _viewModel;
        public PJog(ComponentModels.Component_PJog pJog) {
            // Reuses the view model another view already created for this component, and registers
            // this control as one more owner.
            _viewModel = PJogViewModel.CreateMoveViewModel(pJog, this);

            this.DataContext = _viewModel;
            InitializeComponent();

            // The first editor is always created; the second only when the component defines a
            // second parameter set.
            _pjog0ParameterEditor.Content = CreateParameterEditor(_viewModel.PJog0ParameterEditor);
            if(_viewModel.PJog1ParameterEditor != null) {
                _pjog1ParameterEditor.Content = CreateParameterEditor(_viewModel.PJog1ParameterEditor);
            }
        }

        private Views.ParameterEditor CreateParameterEditor(ComponentModels.Component_Parameters component) {
            return new ParameterEditor(component, null) { HiddenColumns = "DisplayNO", DescriptionVisibility = System.Windows.Visibility.Collapsed, AlwaysShowAdvancedParameters = true };
        }

        private void Cmd_EnableMotor_Execute(object sender, ExecutedRoutedEventArgs e) {
            var vm = this.DataContext as PJogViewModel;
            if(vm == null)
                return;

            try {
                // Works as a toggle: while servo is on, including during a move, the command
                // queues a stop instead of enabling.
                if(vm.ServoOn)
                    vm.StopMove();
                else
                    vm.EnableMotor();
            } catch(Exception ex) {
                // Only exceptions thrown directly reach this box; failures inside queued actions
                // are logged and never come back here.
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this, SharedLibrary.Properties.Localizable.StrError, ex.Message);
            }
        }

        private void Cmd_StartMove_Execute(object sender, ExecutedRoutedEventArgs e) {
            var vm = this.DataContext as PJogViewModel;
            if(vm == null)
                return;

            try {
                // Also a toggle: a press while a move has started stops it. StartMove runs on the
                // calling thread, unlike the queued EnableMotor and StopMove, so its exceptions do
                // show in the box.
                if(vm.StartPressed)
                    vm.StopMove();
                else
                    vm.StartMove();
            } catch(Exception ex) {
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this, SharedLibrary.Properties.Localizable.StrError, ex.Message);
            }
        }

        /// <summary>
        /// Editors are disposed first. The view model is then released with this control as owner,
        /// so a shared instance stays alive for other views.
        /// </summary>
        public void Dispose() {
            var disposable0 = _pjog0ParameterEditor.Content as IDisposable;
            if(disposable0 != null) {
                disposable0.Dispose();
                _pjog0ParameterEditor.Content = null;
            }

            var disposable1 = _pjog1ParameterEditor.Content as IDisposable;
            if(disposable1 != null) {
                disposable1.Dispose();
                _pjog1ParameterEditor.Content = null;
            }

            var vm = this.DataContext as PJogViewModel;
            if(vm != null) {
                vm.Dispose(this);
                vm = null;
            }
            this.DataContext = null;
        }

        private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e) {
            var vm = this.DataContext as PJogViewModel;
            // HelpKeyword returns null once the view model's component has been released.
            SharedLibrary.HelpRegistry.Instance.LaunchHelp(vm.HelpKeyword);
        }

        public class PJogViewModel : BaseLib.NotifyPropertyChangedBase, IDisposable
        {
            private Models.Component_PJog _pJog;
            /// <summary>
            /// Kept apart from _pJog so the Drive subscription can still be removed after Dispose
            /// clears _pJog.
            /// </summary>
            private Models.Module Module { get; set; }

            private PJogViewModel(Models.Component_PJog pJog) {
                _pJog = pJog;
                Module = _pJog.Module;
                Module.Drive.PropertyChanged += OnDrivePropertyChanged;
                _pJog.PropertyChanged += PJog_PropertyChanged;
                State.PropertyChanged += State_PropertyChanged;
                // The first read-only evaluation is queued before the helper is started.
                SetIsReadOnly();
                asyncHelper.Start();
            }

            public static PJogViewModel CreateMoveViewModel(Models.Component_PJog pJog, object owner) {
                // Matches by component reference. The first view creates the instance and its
                // owner list; later views are appended to that list.
                var vm = _pJogViewModels.FirstOrDefault(item => pJog == item._pJog);
                if(vm == null) {
                    vm = new PJogViewModel(pJog);
                    _pJogViewModels.Add(vm);
                    _viewOwnersMap.Add(vm, new List<object> { owner });
                } else
                    _viewOwnersMap[vm].Add(owner);
                return vm;
            }

            internal void EnableMotor() {
                // Queued rather than run directly; an exception inside the action is only logged.
                asyncHelper.AddAction(delegate (CommunicationsLibrary.ICommunicationsContext oc) {
                    try {
                        _pJog.EnableMotor(oc);
                    } catch(Exception e) {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, e.Message, e);
                    }
                });
                SetIsReadOnly();
            }

            internal void StartMove() {
                _pJog.StartMove();
                SetIsReadOnly();
            }

            internal void StopMove() {
                asyncHelper.AddAction(delegate (CommunicationsLibrary.ICommunicationsContext oc) {
                    try {
                        // Null-conditional because Dispose can clear _pJog before this queued
                        // action runs.
                        _pJog?.StopMove(oc);
                    } catch(Exception e) {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, e.Message, e);
                    }
                });
                SetIsReadOnly();
            }

            public void Dispose() {
                // Called without an owner, it tears down this instance and every other shared view
                // model.
                Dispose(null);
            }

            public void Dispose(object owner) {
                List<object> remainingOwners;
                // While other owners still hold this instance, only the caller is removed.
                // Example: owners [A, B]; Dispose(A) removes A and returns; a later Dispose(B)
                // finds no other owner and goes on to full teardown.
                if(owner != null && _viewOwnersMap.TryGetValue(this, out remainingOwners) && remainingOwners.Any(item => item != owner)) {
                    remainingOwners.Remove(owner);
                    return;
                }
                if(asyncHelper != null) {
                    asyncHelper.Stop();
                    asyncHelper = null;
                }
                // State is read through _pJog, so it has to be unsubscribed before _pJog is
                // cleared below.
                if(State != null)
                    State.PropertyChanged -= State_PropertyChanged;

                if(_pJog != null) {
                    _pJog.PropertyChanged -= PJog_PropertyChanged;
                    _pJog = null;
                }

                if(owner == null) {
                    // The static collections are copied and cleared before disposing. The nested
                    // Dispose(null) calls then see an empty list and stop, and the list being
                    // enumerated is never changed. This instance is in the copy, and its second
                    // pass skips what is already released.
                    var copyVMs = _pJogViewModels.ToList();
                    _pJogViewModels.Clear();
                    _viewOwnersMap.Clear();
                    copyVMs.ForEach(item => item.Dispose());
                } else {
                    List<object> owners;
                    // When the last owner goes, the instance leaves the shared list, so a later
                    // CreateMoveViewModel builds a new one.
                    if(_viewOwnersMap.TryGetValue(this, out owners)) {
                        owners.Remove(owner);
                        if(!owners.Any()) {
                            _viewOwnersMap.Remove(this);
                            _pJogViewModels.Remove(this);
                        }
                    }
                }

                // Uses the cached Module, because _pJog and so State are already gone at this
                // point.
                if(Module != null) {
                    if(Module.Drive != null)
                        Module.Drive.PropertyChanged -= OnDrivePropertyChanged;
                    Module = null;
                }
            }

            private void OnDrivePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
                // A drive error queues a stop of any motion through StopMove.
                if(e.PropertyName == nameof(Models.Drive.HasError))
                    try {
                        if(Module != null && Module.Drive != null && Module.Drive.HasError)
                            StopMove();
                    } catch(Exception ex) {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                    }
            }

            private void PJog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
                // Only State changes matter here. They drive the three derived flags and a new
                // read-only evaluation.
                if(e.PropertyName == nameof(_pJog.State)) {
                    NotifyPropertyChanged(nameof(IsCalculatingTrajectory));
                    NotifyPropertyChanged(nameof(ServoOn));
                    NotifyPropertyChanged(nameof(StartPressed));
                    SetIsReadOnly();
                }
            }

            public Models.Component_Parameters PJog0ParameterEditor => _pJog.PJog0ParameterEditor;
            public Models.Component_Parameters PJog1ParameterEditor => _pJog.PJog1ParameterEditor;
            public string EnableButtonText => _pJog.EnableButtonText;
            public string HelpKeyword => _pJog?.HelpKeyword;
            /// <summary>
            /// StartToMove counts as both started and servo on; the ServoOn state alone counts as
            /// servo on but not started.
            /// </summary>
            public bool StartPressed => _pJog?.State == Models.Component_PJog.PJogCommandStates.StartToMove;
            public bool ServoOn => (_pJog?.State == ComponentModels.Component_PJog.PJogCommandStates.StartToMove
                || _pJog?.State == ComponentModels.Component_PJog.PJogCommandStates.ServoOn);
            bool _isReadOnly;
            public bool IsReadOnly {
                get {
                    return _isReadOnly;
                }
                set {
                    if(_isReadOnly != value) {
                        _isReadOnly = value;
                        NotifyPropertyChanged(nameof(IsReadOnly));
                    }
                }
            }

            /// <summary>
            /// Shown until the first queued evaluation sets a tooltip that matches the state.
            /// </summary>
            string _toolTip = Properties.Localizable.StrMotorEnable;
            public string MotorEnableToolTip {
                get {
                    return _toolTip;
                }
                set {
                    if(_toolTip != value) {
                        _toolTip = value;
                        NotifyPropertyChanged(nameof(MotorEnableToolTip));
                    }
                }
            }

            /// <summary>
            /// Stopped and set to null on final Dispose.
            /// </summary>
            private SharedLibrary.AsyncActionHelper asyncHelper = new SharedLibrary.AsyncActionHelper();

            private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
                // An IsSON change only refreshes the read-only flag. Connection and alarm changes
                // can also stop motion.
                if(e.PropertyName == nameof(State.IsConnected) || e.PropertyName == nameof(State.IsSON) || e.PropertyName == nameof(State.AlarmState)) {
                    SetIsReadOnly();
                    if(e.PropertyName != nameof(State.IsSON))
                        try {
                            // Stops motion when disconnected or when AlarmState is above 1, and
                            // only while the data link reports its medium available. Example:
                            // connected with AlarmState 2 stops; AlarmState 1 does not.
                            if(!State.IsConnected || State.AlarmState > 1)
                                if(Module != null)
                                    if(Module.Drive != null)
                                        if(Module.Drive.DataLink != null)
                                            if(Module.Drive.DataLink.IsMediumAvailable)
                                                StopMove();
                        } catch(Exception ex) {
                            SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                        }
                }
            }

            private void SetIsReadOnly() {
                if(_pJog == null)
                    return;

                asyncHelper.AddAction(delegate (CommunicationsLibrary.ICommunicationsContext oc) {
                    try {
                        // Short-circuiting means the mask query talks to the drive only while
                        // servo is on. Example: connected, AlarmState 0, IsSON true, mask false
                        // gives read-only true; IsSON false gives false without a query.
                        IsReadOnly = !State.IsConnected || (State.IsSON && !_pJog.UpdateAndGetPJogStateMaskValues(true, oc)) || (State.AlarmState > 1);
                        // Editors are also locked while servo is on, even when the panel itself is
                        // editable.
                        if(PJog0ParameterEditor != null)
                            PJog0ParameterEditor.IsReadOnly = IsReadOnly || ServoOn;

                        if(PJog1ParameterEditor != null)
                            PJog1ParameterEditor.IsReadOnly = IsReadOnly || ServoOn;

                        // Runs after IsReadOnly is set, because the tooltip choice depends on it.
                        SetMotorEnableToolTip(oc);
                    } catch(Exception e) {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, e.Message, e);
                    }
                });

            }

            /// <summary>
            /// Shared by all PJog views, keyed by view-model instance, with one list of owning
            /// views per instance.
            /// </summary>
            private static List<PJogViewModel> _pJogViewModels = new List<PJogViewModel>();
            private static Dictionary<PJogViewModel, List<object>> _viewOwnersMap = new Dictionary<PJogViewModel, List<object>>();
            public bool IsCalculatingTrajectory => _pJog?.State == ComponentModels.Component_PJog.PJogCommandStates.CalculateMotionTrajectory;

            public Models.IModuleState State => _pJog?.Module?.State;

            private void SetMotorEnableToolTip(CommunicationsLibrary.ICommunicationsContext context) {
                // Reasons are checked in order: disconnected, then alarms above 1, then servo
                // turned on by something other than this PJog.
                if(IsReadOnly) {
                    if(!State.IsConnected)
                        MotorEnableToolTip = Properties.Localizable.StrDriveIsNotConnected;
                    else if(State.AlarmState > 1)
                        MotorEnableToolTip = Properties.Localizable.StrWarningDriveHasAlrams;
                    else if(State.IsSON && !_pJog.IsPJogOn) {
                        // This component's IsPJogOn is false here, so a match is a different PJog
                        // component. A jog that is on takes precedence in the message below.
                        var pjog = Module?.GetComponents<ComponentModels.Component_PJog>()?.FirstOrDefault(item => item.IsPJogOn);
                        var jog = Module?.GetComponents<ComponentModels.Component_Jog>()?.FirstOrDefault(item => item.IsJogOn);
                        if(jog != null)
                            MotorEnableToolTip = string.Format(Properties.Localizable.StrWarnigJogIsOn_, jog.DisplayName);
                        else if(pjog != null)
                            MotorEnableToolTip = string.Format(Properties.Localizable.StrWarningPJogIsOn_, pjog.DisplayName);
                        else
                            MotorEnableToolTip = Properties.Localizable.StrWarnigServoIsOnFromOtherProcedure;
                    }
                } else
                    MotorEnableToolTip = Properties.Localizable.StrEnablePJogMotion;
            }
        }
    }
}
