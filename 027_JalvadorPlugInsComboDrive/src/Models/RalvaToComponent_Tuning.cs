/*
 * Holds the tuning settings for a module: fixed capability flags, a help keyword chosen from the
 * current tuning mode, the tuning-mode read and write, and a cached auto-tuning flag. Each device
 * access runs a delegate through CancelableOperation.ExecuteInThread with a fresh
 * SimpleCommunicationsContext and the same 500 argument, and uses the value the delegate captured
 * once the call returns. The auto-tuning flag is read lazily into a nullable field and cleared,
 * together with TuningMode, whenever the module state reports an IsConnected change. The
 * constructor subscribes to that state and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;
using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    public class RalvaToComponent_Tuning : Component_Tuning
    {
        #region Fields
        private int _pollMonitorTimeoutMS;
        /// <summary>
        /// Bit 0 of the auto-tune state word marks auto-tuning as active: a read of 3 gives 3 &amp;
        /// 1 = 1, so active; a read of 2 gives 0, so inactive.
        /// </summary>
        private const short MaskAutoTuningIsActive = 0x01;
        /// <summary>
        /// Null means not read yet, or cleared by InvalidateAutoTuneState; the IsAutoTuning getter
        /// reads it again on its next call.
        /// </summary>
        private bool? _isAutoTuning;
        public int PollMonitorTimeoutMs
        {
            get { return _pollMonitorTimeoutMS; }
        }
        #endregion

        #region Properties

        public override string HelpKeyword
        {
            get
            {
                // TuningMode is compared as text, so only "1", "3" and "5" select a specific page;
                // null (as set after a connection change) or any other value falls through to the
                // general tuning keyword.
                if (TuningMode == "1")
                    return "MotionPerfect/EtherCAT_Drive_TuningLess";
                else if (TuningMode == "3")
                    return "MotionPerfect/EtherCAT_Drive_One_Parameter_Auto_Tuning";
                else if (TuningMode == "5")
                    return "MotionPerfect/EtherCAT_Drive_Manual_Tuning";
                else
                    return "MotionPerfect/EtherCAT_Drive_Tuning";
            }
        }

        public override bool IsOnlineVibrationSuppressionSupported
        {
            get { return true; }
        }

        public override bool IsOneParameterAutoTuningResponseTypeSupported
        {
            get { return true; }
        }

        public override bool IsManualTuningSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// SwitchTuningMode returns this value, so callers are told after every mode write that a
        /// reset is needed.
        /// </summary>
        public override bool NeedsResetToChangeMode
        {
            get { return true; }
        }
        #endregion

        #region Constructor and destructor

        public RalvaToComponent_Tuning(Module module, int pollMonitorTimeoutMS)
            : base(module)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;

            // The handler stays attached to the module's state until Dispose removes it.
            module.State.PropertyChanged += DriveState_PropertyChanged;
        }
        #endregion

        #region Private members

        void DriveState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in either direction, connect or disconnect, drops both cached values, so
            // nothing read on an earlier connection is reused.
            if (e.PropertyName == "IsConnected")
            {
                InvalidateAutoTuneState();
                TuningMode = null;
            }
        }

        #region Functions creation
        public Function CreateAutoTuning(FrameworkElement sender)
        {
            // Each created function receives the poll monitor value given to the constructor.
            return new AutoTuning(Module, sender, _pollMonitorTimeoutMS);
        }

        public Function CreateInertiaDetection()
        {
            return new LoadInertia(Module, _pollMonitorTimeoutMS);
        }

        public Function CreateTuningModeSetup()
        {
            return new SwitchTuningMode(Module);
        }
        #endregion

        #region IsAutoTuning

        public override bool IsAutoTuning
        {
            get
            {
                // The first get after construction or invalidation performs a device read on the
                // caller's path; later gets return the cached flag.
                if (!_isAutoTuning.HasValue)
                    ReadAutoTuneState();

                return _isAutoTuning.GetValueOrDefault(true);
            }
        }

        private void ReadAutoTuneState()
        {
            try
            {
                string tuningStateValue = null;
                // The InfoField is built and read inside the delegate so that it uses the context
                // passed in; its result is captured into the local variable.
                CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
                {
                    InfoField tuningState = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_STATE_ADDR);
                    tuningStateValue = tuningState.ReadValue(oc);
                }), new SimpleCommunicationsContext(), 500);

                short tuneStateValue;
                // A null or non-numeric reply counts as not auto-tuning instead of failing: "5"
                // gives 5 & 1 = 1, so true, while "" gives false.
                if (short.TryParse(tuningStateValue, out tuneStateValue))
                    _isAutoTuning = (tuneStateValue & MaskAutoTuningIsActive) == MaskAutoTuningIsActive;
                else
                    _isAutoTuning = false;
                // The change is raised after every successful read, even if the flag keeps its
                // value.
                NotifyPropertyChanged("IsAutoTuning");
            }
            catch (Exception e)
            {
                // Any exception in the block, from the read or from a PropertyChanged handler, is
                // rethrown as an ApplicationException with a localized message and the original as
                // its inner exception.
                throw new ApplicationException(Localizable.StrCannotReadAutotuneState, e);
            }
        }

        internal void InvalidateAutoTuneState()
        {
            _isAutoTuning = null;
        }
        #endregion

        public override string ReadTuningMode()
        {
            // The mode comes back as the raw command text and is not stored in TuningMode here.
            return ReadFunctionValue(RalvaToFunctionConstants.TUNE_TUNING_MODE_ADDR);
        }

        public override bool SwitchTuningMode(string newMode)
        {
            // newMode is written as given, with no validation, and TuningMode is not updated by
            // this method.
            SaveFunctionValue(RalvaToFunctionConstants.TUNE_TUNING_MODE_ADDR, newMode);
            return NeedsResetToChangeMode;
        }

        private void SaveFunctionValue(RalvaToFunctionConstants address, string value)
        {
            CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
            {
                Command cmd = new Command(Module, address);
                cmd.Execute(value, oc);
            }), new SimpleCommunicationsContext(), 500);
        }
        
        #endregion Private members
        /// <summary>
        /// Starts as true; the setter raises a change only when the value actually differs.
        /// </summary>
        bool _autoShrinkDiagramsInManualTuningg = true;
        public override bool AutoShrinkDiagramsInManualTuning
        {
            get
            {
                return _autoShrinkDiagramsInManualTuningg;
            }
            set
            {
                if (_autoShrinkDiagramsInManualTuningg != value)
                {
                    _autoShrinkDiagramsInManualTuningg = value;
                    NotifyPropertyChanged("AutoShrinkDiagramsInManualTuning");
                }
            }
        }

        #region Protected vitual members

        protected string ReadFunctionValue(RalvaToFunctionConstants address)
        {
            string tuningModeValue = null;
            CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
            {
                Command cmd = new Command(Module, address);
                tuningModeValue = cmd.ExecuteGet(oc);
            }), new SimpleCommunicationsContext(), 500);
            return tuningModeValue;
        }
        #endregion Protected vitual members

        public override void Dispose()
        {
            // The null check keeps Dispose from failing when Module is absent; base.Dispose runs
            // after the handler is removed.
            if (Module != null)
                Module.State.PropertyChanged -= DriveState_PropertyChanged;

            base.Dispose();
        }
    }
}
