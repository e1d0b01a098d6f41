/*
 * Connects the tuning workspace models to this drive. Loading manual tuning state turns model
 * follow and full-closed off, reads the drive's control mode through a status command and binds
 * the gain switch mode parameter. Loading one-parameter tuning state binds the damping selection
 * sub-parameter. Subscribed PropertyChanged handlers copy later display-value changes into the
 * models, the Save methods write model values back only for parameters a Load found, and Dispose
 * removes the handlers. A Load must therefore run before its matching Save can write anything.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.PlugIns.AgileDrive.Models.Tuning
{
    /// <summary>
    /// Class to provide access to the Tuning block from the Tuning Workspace
    /// </summary>
    public class TuningContext : TuningContextBase
    {
        #region Private Members

        /// <summary>
        /// Set by LoadGainSwitchMode and cleared by Dispose; while it is null,
        /// SaveManualTuninigState writes nothing.
        /// </summary>
        private Parameter _gainSwitchParameter;
        /// <summary>
        /// Created on the first LoadControlMode and reused by later loads until Dispose clears it.
        /// </summary>
        private Command _readControlMode;

        /// <summary>
        /// CSP is the offset subtracted from the drive's mode, so CSP 8, CSV 9 and CST 10 become 0,
        /// 1 and 2 before the enum check.
        /// </summary>
        const int CiA_402_CTRL_MODE_CSP = 8; //Cyclic Synchronous position
        const int CiA_402_CTRL_MODE_CSV = 9; //Cyclic Synchronous velocity.
        const int CiA_402_CTRL_MODE_CST = 10; //Cyclic Synchronous torque.

        /// <summary>
        /// Sub-index of the damping selection child inside the tuning function selection parameter.
        /// </summary>
        private const int Pn100_3_DampingSelection_SubParameter = 3;

        /// <summary>
        /// Set by LoadOneParameterTuningState; while it is null, SaveOneParameterTuningState writes
        /// nothing.
        /// </summary>
        private Parameter _dampingSelectionParameter;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// Fixed list of fifteen tuning block names offered for this drive, built once per
        /// instance.
        /// </summary>
        public override IEnumerable<string> SupportedTuningBlocks { get; } = new string[]
                                                                            { "Position Control",
                                                                                "Speed Feed Forward",
                                                                                "Speed Feed Forward Follow",
                                                                                "Model Tracking Control",
                                                                                "Speed control",
                                                                                "Torque feed forward",
                                                                                "Torque feed forward Follow",
                                                                                "Torque filter",
                                                                                "Torque limit",
                                                                                "Notch filter",
                                                                                "Anti-resonance filter",
                                                                                "Mixed Deviation Calculation & Alarm",
                                                                                "Gain Switching Times",
                                                                                "Gain Switching Level & Hysteresis",
                                                                                "Gain Switching Actual Speed Threshold"};

        #endregion Properties

        #region Override

        public override void LoadManualTuninigState(ManualTuning manualTuning)
        {
            // Base state is loaded first; the two flags are then forced off for this drive before
            // the control and gain switch modes are read.
            base.LoadManualTuninigState(manualTuning);

            manualTuning.ModelFollow = false;
            manualTuning.FullClosed = false;

            LoadControlMode();

            LoadGainSwitchMode();
        }

        private void LoadControlMode()
        {
            int? ctrlMode = null;

            try
            {
                if (_readControlMode == null)
                {
                    _readControlMode = new Command(_manualTuning.Module, RalvaToFunctionConstants.DriveStatusRead);
                }

                // The status read runs through ExecuteInThread on a new communications context,
                // and its reply is parsed as an integer.
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    ctrlMode = int.Parse(_readControlMode.ExecuteGet(oc));
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is only logged, which leaves ctrlMode null
                // so SetCtrlMode falls back to Torque.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }

            SetCtrlMode(ctrlMode);
        }

        private void SetCtrlMode(int? axesControlMode)
        {
            if (axesControlMode != null)
            {
                // For example, drive mode 9 gives 1. Mode 6 gives -2, which the byte cast below
                // wraps to 254 in the default unchecked context, so it fails the enum check unless
                // 254 is defined.
                int ctlMode = axesControlMode.Value - CiA_402_CTRL_MODE_CSP;

                // A non-null mode that does not map to a ControlModesEnum value falls back to
                // Torque, the same as an unknown mode.
                if (Enum.IsDefined(typeof(ManualTuning.ControlModesEnum), (ManualTuning.ControlModesEnum)(byte)ctlMode))
                {
                    _manualTuning.CtrlMode = (byte)ctlMode;
                }
                else
                {
                    _manualTuning.CtrlMode = (byte)ManualTuning.ControlModesEnum.Torque; //Go to Torque mode for the others.
                }
            }
            else
            {
                _manualTuning.CtrlMode = (byte)ManualTuning.ControlModesEnum.Torque; // if mode cannot be established, in torque mode controls aren't visible.
            }
        }

        private void LoadGainSwitchMode()
        {
            // The lookup runs only while no parameter is held. A failed lookup leaves the field
            // null, so the next load tries again, while a parameter that is found is subscribed
            // only once.
            if (_gainSwitchParameter == null)
            {
                var componentEditor = _manualTuning.Module.GetComponent<Component_Parameters>();
                if (componentEditor != null)
                {
                    // FirstOrDefault can return null here, so the result is checked before it
                    // is used.
                    _gainSwitchParameter = componentEditor.Parameters.FirstOrDefault(item => item.Info.number == DX5Parameters.Instance.Gain_Switch_Mode);
                    if (_gainSwitchParameter == null)
                    {
                        return;
                    }

                    // Subscribing before the read below lets the handler copy the value in once
                    // the read changes DisplayValue.
                    _gainSwitchParameter.Value.PropertyChanged += Value_PropertyChanged;

                    // Sync or Modified means the held value is used directly, and Unknown triggers
                    // a read from the drive. Any other state copies nothing.
                    if (_gainSwitchParameter.Value.State == ValueState.Sync || _gainSwitchParameter.Value.State == ValueState.Modified)
                    {
                        _manualTuning.GainSwitchMode = _gainSwitchParameter.Value.DisplayValue;
                    }
                    else if (_gainSwitchParameter.Value.State == ValueState.Unknown)
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                        {
                            componentEditor.ReadParameters(new[] { _gainSwitchParameter }, true, true, oc);
                        }, new SimpleCommunicationsContext(), 500);
                    }
                }
            }
        }

        /// <summary>
        /// Only DisplayValue changes are passed on; other property notifications are ignored.
        /// </summary>
        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IValue.DisplayValue) == true)
            {
                _manualTuning.GainSwitchMode = _gainSwitchParameter.Value.DisplayValue;
            }
        }

        public override void SaveManualTuninigState(ManualTuning.ManualTuneSetting settings)
        {
            base.SaveManualTuninigState(settings);

            // Only writes when the caller included GainSwitchMode in the flags and
            // LoadManualTuninigState found the parameter.
            if (((settings & ManualTuning.ManualTuneSetting.GainSwitchMode) == ManualTuning.ManualTuneSetting.GainSwitchMode) && _gainSwitchParameter != null)
            {
                // The model value goes into the parameter before the write so that the write sends
                // it.
                _gainSwitchParameter.Value.DisplayValue = _manualTuning.GainSwitchMode;
                var componentEditor = _manualTuning.Module.GetComponent<Component_Parameters>();
                if (componentEditor != null)
                {
                    // These are the same flags as the named writeNow and saveToDrive arguments
                    // used in SaveOneParameterTuningState.
                    componentEditor.WriteParameters(new[] { _gainSwitchParameter }, true, true);
                }
            }
        }

        public override void LoadOneParameterTuningState(OneParameterAutoTuning oneParameterAutoTuning)
        {
            base.LoadOneParameterTuningState(oneParameterAutoTuning);

            var componentEditor = _oneParameterAutoTuning.Module.GetComponent<Component_Parameters>();
            if (componentEditor != null)
            {
                // Looked up by Info.number on every call, unlike the gain switch parameter, which
                // is cached after the first success.
                var parentparameter = componentEditor.Parameters.FirstOrDefault(item => item.Info.number == DX5Parameters.Instance.Tuning_Function_Selection);
                _dampingSelectionParameter = parentparameter?.Children.FirstOrDefault(item => item.SubIndex == Pn100_3_DampingSelection_SubParameter);

                if (_dampingSelectionParameter != null)
                {
                    // Subscribed before any read so that a later change to the sub-parameter's
                    // display value reaches ResponseType.
                    _dampingSelectionParameter.Value.PropertyChanged += Pn100_3_PropertyChanged;

                    // The state checked is the parent's, and an Unknown state reads the whole
                    // parent, since the child is reached through it.
                    if (parentparameter.Value.State == ValueState.Sync || parentparameter.Value.State == ValueState.Modified)
                    {
                        _oneParameterAutoTuning.ResponseType = _dampingSelectionParameter.Value.DisplayValue;
                    }
                    else if (parentparameter.Value.State == ValueState.Unknown)
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                        {
                            componentEditor.ReadParameters(new[] { parentparameter }, true, true, oc);
                        }, new SimpleCommunicationsContext(), 500);
                    }
                }
            }
        }

        private void Pn100_3_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IValue.DisplayValue) == true)
            {
                _oneParameterAutoTuning.ResponseType = _dampingSelectionParameter.Value.DisplayValue;
            }
        }

        public override void SaveOneParameterTuningState(OneParameterAutoTuning.AutoTuneSetting setting)
        {
            base.SaveOneParameterTuningState(setting);

            // Writes only when the caller included ResponseType in the flags and
            // LoadOneParameterTuningState found the sub-parameter.
            if (((setting & OneParameterAutoTuning.AutoTuneSetting.ResponseType) == OneParameterAutoTuning.AutoTuneSetting.ResponseType) && _dampingSelectionParameter != null)
            {
                _dampingSelectionParameter.Value.DisplayValue = _oneParameterAutoTuning.ResponseType;
                var componentEditor = _oneParameterAutoTuning.Module.GetComponent<Component_Parameters>();
                if (componentEditor != null)
                {
                    // The parent is written rather than the child, so the sub-parameter's new
                    // value goes out as part of the whole parameter.
                    componentEditor.WriteParameters(new[] { _dampingSelectionParameter.Parent }, writeNow: true, saveToDrive: true);
                }
            }
        }

        public override void Dispose()
        {
            // The field is cleared before unsubscribing, so a second Dispose finds null and skips
            // the removal.
            var gainSwitchParameter = _gainSwitchParameter;
            if (gainSwitchParameter != null)
            {
                _gainSwitchParameter = null;
                gainSwitchParameter.Value.PropertyChanged -= Value_PropertyChanged;
            }

            _readControlMode = null;

            var dampingSelectionParameter = _dampingSelectionParameter;
            if (dampingSelectionParameter != null)
            {
                _dampingSelectionParameter = null;
                dampingSelectionParameter.Value.PropertyChanged -= Pn100_3_PropertyChanged;
            }

            // Base cleanup runs last, after this class's handlers are detached.
            base.Dispose();
        }
        #endregion Override
    }
}
