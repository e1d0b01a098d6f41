/*
 * Builds the jog control for one drive module: it exposes whether jogging is on, whether a move is
 * allowed, and tooltip texts for the UI. Every drive command is queued on `_asyncHelper`, which
 * runs it later with a communications context; failures are logged rather than thrown back to the
 * caller. Derived classes supply the drive-specific reads and writes through the abstract methods.
 * The component listens to the module's `LockedBy` change and to an optional
 * cable-break-protection component. Disposing it stops listening and tries to switch jogging off.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using P = Jalvador.DrivesLib.Properties.Localizable;

// ReSharper disable CheckNamespace
namespace Jalvador.DrivesLib.Models
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Base for a drive's jog component: public methods only queue work, and the protected abstract
    /// overloads that take a context do the actual drive I/O.
    /// </summary>
    public abstract class Component_Jog : DriveComponent
    {
        public enum JogState
        {
            Run,
            Forward,
            StopForward,
            Backward,
            StopBackward,
            /// <summary>
            /// Stop has the same numeric value as HardStop, so comparing or switching on a JogState
            /// cannot tell the two apart.
            /// </summary>
            Stop,
            Idel,
            Disabled,
            /// <summary>
            /// The axis itself is disabled (the controller test move reports it): a stop, so the jog counts as off.
            /// </summary>
            HardStop = Stop
        }

        /// <summary>
        /// Looked up on the module when the component is built and may be null; Dispose
        /// unsubscribes from it, disposes it and clears it.
        /// </summary>
        protected Component_CableBreakProtection _cableBreakProtection;

        public override string HelpKeyword
        {
            get { return @"MotionPerfect/EtherCAT_Drive_Jog"; }
        }

        /// <summary>
        /// Starts as the motor-enable text until SetMotorEnableToolTip replaces it.
        /// </summary>
        private string _toolTip = P.StrMotorEnable;


        /// <summary>
        /// When true, SetMotorEnableToolTip picks a text explaining why jogging is blocked; when
        /// false, it always shows the enable-motion text.
        /// </summary>
        public virtual bool IsReadOnly { get; set; }

        public virtual string EnableButtonText
        {
            get { return P.StrJogEnable; }
        }

        /// <summary>
        /// Reads the current jog state from the drive. ToggleJog uses the result to choose disable
        /// or enable, and the cable-break handler uses it to decide whether to report an error.
        /// </summary>
        protected abstract bool UpdateAndGetIsJogOn(ICommunicationsContext context);

        public virtual string MotorEnableToolTip
        {
            get { return _toolTip; }
            set
            {
                // Raises a change only when the text really changes, so repeated identical updates
                // do not redraw bound controls.
                if (_toolTip != value)
                {
                    _toolTip = value;
                    NotifyPropertyChanged("MotorEnableToolTip");
                }
            }
        }

        public string JogButtonToolTip
        {
            get
            {
                // Checked first, so a drive that is both locked and not jogging shows the enable
                // warning, not the lock message.
                if (!IsJogOn) return P.StrWarningDoMotroEnableToMoveMotor;
                // Reaching this line means IsJogOn is true and IsDriveMoveEnabled is false, so
                // LockedBy is non-null and belongs to another component.
                if (!IsDriveMoveEnabled) return string.Format(P.StrDriveIsLockedBy_0_, Module.LockedBy.DisplayName);
                return P.StrMove;
            }
        }

        private bool _isJogOn;

        public bool IsJogOn
        {
            get { return _isJogOn; }
            protected set
            {
                if (_isJogOn != value)
                {
                    _isJogOn = value;
                    NotifyPropertyChanged("IsJogOn");
                    // IsDriveMoveEnabled and JogButtonToolTip are derived from IsJogOn and have no
                    // setters of their own, so their change events are raised here.
                    NotifyPropertyChanged("IsDriveMoveEnabled");
                    NotifyPropertyChanged("JogButtonToolTip");
                }
            }
        }

        public bool IsDriveMoveEnabled
        {
            // A move is allowed only while jogging is on and the module is either unlocked or
            // locked by this same component.
            get { return IsJogOn && (Module.LockedBy == null || Module.LockedBy == this); }
        }

        public abstract Component_Parameters ParameterEditor { get; }

        public Component_Jog(string title, Module module, int ioTimeout, AsyncActionHelper asyncHelper)
            : base(title, module, ioTimeout, asyncHelper)
        {
            // Removed again in Dispose; it keeps the lock-dependent properties current.
            Module.PropertyChanged += Module_PropertyChanged;
            _cableBreakProtection = module.GetComponent<Component_CableBreakProtection>();
            // With no cable-break component on the module, no cable-break handling is done.
            if (_cableBreakProtection != null)
            {
                _cableBreakProtection.PropertyChanged += _cableBreakProtection_PropertyChanged;
            }
        }

        private void _cableBreakProtection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BreakProtectionActivated")
            {
                // The drive read runs on the helper's queue, not on the thread that raised the
                // change.
                _asyncHelper.AddAction(oc =>
                {
                    try
                    {
                        // Short-circuit: the drive is only queried when protection has just become
                        // active, and an error is pushed only if jogging was on.
                        if (_cableBreakProtection.BreakProtectionActivated && UpdateAndGetIsJogOn(oc))
                        {
                            PushError(new Exception(P.StrTheProcedureWasStoppedBecauseCableBreakProtectionHasBeenActivated_));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Exceptions end here because nothing awaits the queued action.
                        Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                    }
                });
            }
        }

        public void AsyncUpdateAndGetIsJogOn()
        {
            _asyncHelper.AddAction(oc =>
            {
                try
                {
                    UpdateAndGetIsJogOn(oc);
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                }
            });
        }

        public void StartJog(bool forward)
        {
            _asyncHelper.AddAction(oc =>
            {
                try
                {
                    // Start passes false for the stop flag; StopJog passes true to the same two
                    // methods.
                    if (forward)
                    {
                        ForwardJog(oc, false);
                    }
                    else
                    {
                        BackwardJog(oc, false);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                }
            });
        }

        public void StopJog(bool forward)
        {
            _asyncHelper.AddAction(oc =>
            {
                try
                {
                    if (forward)
                    {
                        ForwardJog(oc, true);
                    }
                    else
                    {
                        BackwardJog(oc, true);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                }
            });
        }

        public void ToggleJog()
        {
            _asyncHelper.AddAction(oc =>
            {
                try
                {
                    // Decides on a fresh drive read, not the cached IsJogOn, so a stale UI state
                    // does not invert the toggle.
                    if (UpdateAndGetIsJogOn(oc))
                    {
                        DisableJog(oc, false);
                    }
                    else
                    {
                        EnableJog(oc);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                }
            });
        }

        /// <summary>
        /// Queues the protected overload without force.
        /// </summary>
        public void DisableJog()
        {
            _asyncHelper.AddAction(oc =>
            {
                try
                {
                    DisableJog(oc, false);
                }
                catch (Exception exception)
                {
                    Logger.LogMessage(LogMessageType.Error, exception.Message, exception);
                }
            });
        }

        /// <summary>
        /// Only in read-only mode does it explain the block, in this order: not connected, alarms,
        /// servo on, external error. If none of these applies, the tooltip is left as it was.
        /// </summary>
        protected void SetMotorEnableToolTip(bool isJog, IModuleState driveState, string externalError)
        {
            if (IsReadOnly)
            {
                if (!driveState.IsConnected && !isJog)
                {
                    MotorEnableToolTip = P.StrDriveIsNotConnected;
                }
                else if (driveState.AlarmState > 1 && !isJog)
                {
                    MotorEnableToolTip = P.StrWarningHasAlamsJogDisable;
                }
                else if (driveState.IsSON && !isJog)
                {
                    // Queued so the module's components can be searched off the calling path. A
                    // PJog that is on takes precedence over a jog that is on, and the jog search
                    // can also find this component itself.
                    _asyncHelper.AddAction(oc =>
                   {
                       var pjog = Module?.GetComponents<Component_PJog>()?.FirstOrDefault(x => x.IsPJogOn);
                       var jog = Module?.GetComponents<Component_Jog>()?.FirstOrDefault(x => x.IsJogOn);
                       if (pjog != null)
                       {
                           MotorEnableToolTip = string.Format(P.StrWarningPJogIsOn_, pjog.DisplayName);
                       }
                       else if (jog != null)
                       {
                           MotorEnableToolTip = string.Format(P.StrWarnigJogIsOn_, jog.DisplayName);
                       }
                       else
                           MotorEnableToolTip = P.StrWarningServoOnJogDisable;
                   });
                }
                else if (!string.IsNullOrEmpty(externalError))
                {
                    // Used only when none of the drive-state reasons above applies.
                    MotorEnableToolTip = externalError;
                }
            }
            else
            {
                // Outside read-only mode, the arguments are ignored.
                MotorEnableToolTip = P.StrEnableJogMotion;
            }
        }

        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            // Double dispatch: the visitor gets the overload for this jog type.
            return visitor.Visit(this);
        }

        protected abstract void EnableJog(ICommunicationsContext context);

        protected abstract void DisableJog(ICommunicationsContext context, bool force = false);

        protected abstract void ForwardJog(ICommunicationsContext context, bool stopForward);

        protected abstract void BackwardJog(ICommunicationsContext context, bool stopBackward);

        public virtual void LoadSettings(XElement settings)
        {
            // Skipped when the module overrides this component or there is no parameter editor. A
            // missing JogSettings element also leaves the drive untouched.
            if (!Module.IsComponentOverriden(this, typeof(Component_Jog)) && ParameterEditor != null)
            {
                var jogSettings = settings.Element("JogSettings");
                if (jogSettings != null)
                {
                    CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                    {
                        CancelableOperation.Progress.LogMessage(P.StrReadingParameters_);
                        foreach (var p in jogSettings.Elements("Parameter"))
                        {
                            var index = p.GetAttributeValueOrDefault<int>("Index");
                            var value = p.GetAttributeValueOrDefault<string>("Value");
                            // Entries are matched to editor parameters by Index; entries matching
                            // no parameter are skipped.
                            var parameter = ParameterEditor.Parameters.FirstOrDefault(x => x.Index == index);
                            if (parameter == null) continue;
                            parameter.Value.DisplayValue = value;
                            // Each value is written to the drive one at a time, in file order,
                            // within the 500 timeout given to the thread.
                            Module.DataLink.WriteObjectValue(parameter, oc);
                        }
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
        }

        public abstract XElement SaveSettings();

        private void Module_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The lock owner feeds IsDriveMoveEnabled and JogButtonToolTip, so both are
            // re-announced.
            if (e.PropertyName == "LockedBy")
            {
                NotifyPropertyChanged("IsDriveMoveEnabled");
                NotifyPropertyChanged("JogButtonToolTip");
            }
        }

        public override void Dispose()
        {
            // The field is copied and cleared before unsubscribing and disposing.
            var helper = _cableBreakProtection;
            _cableBreakProtection = null;
            if (helper != null)
            {
                helper.PropertyChanged -= _cableBreakProtection_PropertyChanged;
                helper.Dispose();
            }
            try
            {
                // Jogging is switched off with a context and timeout made for disposal. Failure is
                // logged only as a warning, so the rest of disposal still runs.
                CancelableOperation.ExecuteInThread((ICommunicationsContext oc) => { DisableJog(oc); }, CreateCommunicationsContext(Communication_CreateContextfor.Disposing), CalculateUiTimeout(Communication_CreateContextfor.Disposing, true));
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogMessageType.Warning, exception.Message, exception);
            }
            if (Module != null)
            {
                Module.PropertyChanged -= Module_PropertyChanged;
            }
            base.Dispose();
        }
    }
}
