/*
 * Manual tuning model for a drive module. When the tuning component supports manual tuning, the
 * constructor builds one editor per control case (position, speed, full closed, model follow),
 * plus three gain-switching editors, and subscribes to the module state. ReadTuningSettings lets
 * the ITuningContext load its stored state into this object on the first call. After that, a
 * change to CtrlMode or GainSwitchMode re-selects ActiveEditor and recomputes which gain-switching
 * inputs are enabled. ReadOnly is pushed to the active editor and the gain-switching editors,
 * SaveSettings forwards to the context only once data has loaded, and Dispose releases the
 * context, the editors and the builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.Configuration;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Tuning
{
    using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

    public class ManualTuning : TuningCore
    {
        /// <summary>
        /// Mode passed to SwitchTuningMode when the constructor is asked to apply a mode.
        /// </summary>
        private const string DefaultManualTuningMode = "5";

        /// <summary>
        /// Guards SaveSettings. It is false while ReadTuningSettings runs, so property changes made
        /// during loading are not saved back.
        /// </summary>
        private volatile bool _dataLoaded;
        /// <summary>
        /// Subset editor holding only the application function selections parameter. It is created
        /// alongside the gain-switching editors and released in Dispose.
        /// </summary>
        private Component_Parameters _compoundParameterEditor;

        #region Private Fields

        private ManualTuningParametersEditorsBuilder _editorsBuilder;
        private ManualTuningPositionCtrlMode _positionControlModeEditor;
        private ManualTuningSpeedCtrlMode _speedCtrModeEditor;
        private ManualTuningFullClosedMode _fullClosedModeEditor;
        private ManualTuningModelFollowMode _modelFolowModeEditor;

        /// <summary>
        /// Parameter number used to build _compoundParameterEditor.
        /// </summary>
        private readonly ushort Pn_005_Application_Function_Selections = (ushort)Parameters.Instance.Application_Function_Selections;
        private readonly byte Pn005_2_Torque_Feed_forward_Method = (byte)Parameters.Instance.Torque_Feed_forward_Method;
        private readonly byte Pn005_3_Speed_Feed_forward_Method = (byte)Parameters.Instance.Speed_Feed_forward_Method;

        /// <summary>
        /// Assigned only when manual tuning is supported, so it stays null otherwise.
        /// </summary>
        private ITuningContext _controlModeContext;
        #endregion

        #region Properties 

        private string _gainSwitchMode;
        /// <summary>
        /// Choices offered for GainSwitchMode. Their keys are the strings that
        /// RefreshAvailableGainSwithModeParameters compares the mode against.
        /// </summary>
        private IEnumerable<TuningDataItem> _gainSwitchModes = new List<TuningDataItem>()
                                                                   {
                                                                       new TuningDataItem("0",Localizable.StrFixedToFirstSetOfGains),
                                                                       new TuningDataItem("1",Localizable.StrExternalSwitch),
                                                                       new TuningDataItem("2",Localizable.StrTorqueReference),
                                                                       new TuningDataItem("3",Localizable.StrDeviationCounterValue),
                                                                       new TuningDataItem("4",Localizable.StrGivenAccelerationValue),
                                                                       new TuningDataItem("5",Localizable.StrSpeedSetting),
                                                                       new TuningDataItem("6",Localizable.StrPositionCommandInput),
                                                                       new TuningDataItem("7",Localizable.StrActualSpeed_7),
                                                                       new TuningDataItem("8",Localizable.StrPositionCommandAndActualSpeed),
                                                                       new TuningDataItem("9",Localizable.StrFixedToTheSecondSetOfGains),
                                                                       new TuningDataItem("10",Localizable.StrPositioningCompleted)
                                                                   };

        bool _canChangeGainSwitch = true;
        bool _canChangePn005FeedforwardMethods = true;

        private bool _canSetTimes;
        private bool _canSetLevelAndHysteresis;
        private bool _canSetThreshold;

        /// <summary>
        /// Modes that enable the switching-time editor: every key in the mode list except "0" and
        /// "9".
        /// </summary>
        private readonly String[] timesGainSwitchModes = { "1", "2", "3", "4", "5", "6", "7", "8", "10" };
        /// <summary>
        /// Modes "2" to "8" enable the level and hysteresis editor; the threshold editor is enabled
        /// only for "8".
        /// </summary>
        private readonly String[] levelGainSwithModes = { "2", "3", "4", "5", "6", "7", "8" };
       
        /// <summary>
        /// Makes LoadManualTuningConfiguration hand this object to the context only once.
        /// </summary>
        private bool _configurationLoaded;  

        private byte _ctrlMode;     
        private bool _modelFollow;
        private bool _fullClosed;

        public bool IsOnlineVibrationSuppressionSupported
        {
            get { return Module.GetComponent<Component_Tuning>().IsOnlineVibrationSuppressionSupported; }
        }

        public bool IsManualTuningSupported
        {
            get { return Module.GetComponent<Component_Tuning>().IsManualTuningSupported; }
        }

        /// <summary>
        /// The gain-switching editors are null when manual tuning is unsupported, or when the
        /// builder returns another type for the key, because of the as casts.
        /// </summary>
        public ManualTuningGainSwitchingTimes GainSwitchTimesEditor { get; private set; }
        public ManualTuningGainSwitchingThreshold GainSwitchingThresholdEditor { get; private set; }
        public ManualTuningGainSwitchingLevelAndHysteresis GainSwitchingLevelAndHysteresisEditor { get; private set; }

        public IModuleState State
        {
            get { return Module?.State; }
        }

        private ParametersEditorBase _activeEditor;

        #endregion

        #region Constructors

        /// <summary>
        /// controlModeContext is used only when manual tuning is supported. The AutoShrinkDiagrams
        /// setting and the optional mode switch apply in either case.
        /// </summary>
        public ManualTuning(Module module, ITuningContext controlModeContext, bool applyMode)
            : base(module)
        {
            if (IsManualTuningSupported)
            {
                _editorsBuilder = new ManualTuningParametersEditorsBuilder(this);
                _positionControlModeEditor =
                    new ManualTuningPositionCtrlMode("Position Control Mode", Localizable.StrPositionControlMode, _editorsBuilder, controlModeContext.SupportedTuningBlocks);
                _speedCtrModeEditor = new ManualTuningSpeedCtrlMode("Speed Control Mode", Localizable.StrSpeedControlMode, _editorsBuilder, controlModeContext.SupportedTuningBlocks);
                _fullClosedModeEditor = new ManualTuningFullClosedMode("Full Closed Mode", Localizable.StrFullClosedMode, _editorsBuilder, controlModeContext.SupportedTuningBlocks);
                _modelFolowModeEditor = new ManualTuningModelFollowMode("Model Follow Mode", Localizable.StrModelFollowMode, _editorsBuilder, controlModeContext.SupportedTuningBlocks); 
                CreateGainSwitchEditors();
                // Removed in Dispose; while subscribed, the module state holds a reference to this
                // object.
                Module.State.PropertyChanged += OnDriveStateChanged;            
                this._controlModeContext = controlModeContext;
            }
            // Goes through the property setter. If the stored value is false, it differs from the
            // field's default of true, so the value is written straight back to the tuning
            // component and a change notification is raised.
            AutoShrinkDiagrams = Module.GetComponent<Component_Tuning>().AutoShrinkDiagramsInManualTuning;
            if (applyMode)
            {
                SwitchTuningMode(DefaultManualTuningMode);
            }

        }

        private void CreateGainSwitchEditors()
        {
            GainSwitchTimesEditor = _editorsBuilder.BuildEditor("Gain Switching Times") as ManualTuningGainSwitchingTimes; 
            GainSwitchingThresholdEditor = _editorsBuilder.BuildEditor("Gain Switching Actual Speed Threshold") as ManualTuningGainSwitchingThreshold;
            GainSwitchingLevelAndHysteresisEditor = _editorsBuilder.BuildEditor("Gain Switching Level & Hysteresis") as ManualTuningGainSwitchingLevelAndHysteresis;
            // Editors created here have not seen earlier ReadOnly changes, so the current value is
            // applied now.
            SetReadOnlyOnGainSwitchingEditors(ReadOnly);
            var pEditor = Module.GetComponent<Component_Parameters>();
            _compoundParameterEditor = pEditor.CreateSubSetEditor(new[] { Pn_005_Application_Function_Selections });
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A new mode re-selects the active editor and the enabled gain-switching inputs before the
        /// change is announced.
        /// </summary>
        public string GainSwitchMode
        {
            get { return this._gainSwitchMode; }

            set
            {
                if (this._gainSwitchMode != value)
                {
                    this._gainSwitchMode = value;
                    RefreshAvailableForConfigurationParameters();
                    NotifyPropertyChanged("GainSwitchMode");
                }
            }
        }

        public IEnumerable<TuningDataItem> GainSwitchModes
        {
            get { return this._gainSwitchModes; }

            set
            {
                if (!ReferenceEquals(this._gainSwitchModes, value))
                {
                    this._gainSwitchModes = value;
                    NotifyPropertyChanged("GainSwitchModes");
                }
            }
        }

        /// <summary>
        /// Turning an input on makes its editor load its parameters; turning it off loads nothing.
        /// CanSetLevelAndHysteresis and CanSetThreshold follow the same pattern.
        /// </summary>
        public bool CanSetTimes
        {
            get { return this._canSetTimes; }

            set
            {
                if (this._canSetTimes != value)
                {
                    this._canSetTimes = value;
                    if (value)
                    {
                        GainSwitchTimesEditor?.LoadParameters();
                    }
                    NotifyPropertyChanged("CanSetTimes");
                }
            }
        }

        public bool CanSetLevelAndHysteresis
        {
            get { return this._canSetLevelAndHysteresis; }

            set
            {
                if (this._canSetLevelAndHysteresis != value)
                {
                    this._canSetLevelAndHysteresis = value;
                    if (value)
                    {
                        GainSwitchingLevelAndHysteresisEditor?.LoadParameters();
                    }
                    NotifyPropertyChanged("CanSetLevelAndHysteresis");
                }
            }
        }

        public bool CanSetThreshold
        {
            get { return this._canSetThreshold; }

            set
            {
                if (this._canSetThreshold != value)
                {
                    this._canSetThreshold = value;
                    if (value)
                    {
                        GainSwitchingThresholdEditor?.LoadParameters();
                    }
                    NotifyPropertyChanged("CanSetThreshold");
                }
            }
        }

        public bool CanChangeGainSwitch
        {
            get { return _canChangeGainSwitch; }

            set 
            {
                if (_canChangeGainSwitch != value)
                {
                    _canChangeGainSwitch = value;
                    NotifyPropertyChanged("CanChangeGainSwitch");
                }
            }
        }

        public bool CanChangePn005FeedforwardMethods
        {
            get { return _canChangePn005FeedforwardMethods; }

            set
            {
                if (this._canChangePn005FeedforwardMethods != value)
                {
                    this._canChangePn005FeedforwardMethods = value;
                    NotifyPropertyChanged("CanChangePn005FeedforwardMethods");
                }
            }
        }

        #endregion
        /// <summary>
        /// A CtrlMode outside 0 to 2 matches no case and leaves ActiveEditor unchanged, but
        /// gain-switching availability is still recomputed.
        /// </summary>
        private void RefreshAvailableForConfigurationParameters()
        {
            switch ((ControlModesEnum)CtrlMode)
            {
                case ControlModesEnum.Position:
                    RefreshAvailableModeEditorForPositionControl(); 
                    break;
                case ControlModesEnum.Velocity:
                    ActiveEditor = _speedCtrModeEditor;
                    break;
                case ControlModesEnum.Torque:
                    ActiveEditor = null;
                    break;
            }
            RefreshAvailableGainSwithModeParameters();
        }

        /// <summary>
        /// FullClosed is checked before ModelFollow. For example, ModelFollow=true with
        /// FullClosed=true selects _fullClosedModeEditor.
        /// </summary>
        private void RefreshAvailableModeEditorForPositionControl()
        { 
            if (!ModelFollow && !FullClosed)
            {
                ActiveEditor = _positionControlModeEditor;
                return;
            }
            if (FullClosed)
            {
                ActiveEditor = _fullClosedModeEditor;
                return;
            }
            if (ModelFollow)
            {
                ActiveEditor = _modelFolowModeEditor;
            }

        }

        /// <summary>
        /// Gain switching can be changed for any CtrlMode except torque and velocity, including an
        /// unknown value such as 3. For example, CtrlMode 0 with GainSwitchMode "8" enables times,
        /// level/hysteresis and threshold, while "0" or "9" enables none of them.
        /// </summary>
        private void RefreshAvailableGainSwithModeParameters()
        {
            var controlMode = (ControlModesEnum)CtrlMode;
            CanChangeGainSwitch = controlMode != ControlModesEnum.Torque && controlMode != ControlModesEnum.Velocity;
            this.CanSetTimes = CanChangeGainSwitch && timesGainSwitchModes.Contains(this.GainSwitchMode);
            this.CanSetLevelAndHysteresis = CanChangeGainSwitch && levelGainSwithModes.Contains(this.GainSwitchMode);
            this.CanSetThreshold = CanChangeGainSwitch && this.GainSwitchMode == "8";
        }

        #region Public Methods

        public override void ReadTuningSettings()
        {
            // Cleared first so that SaveSettings calls triggered by property changes during the
            // load are ignored.
            _dataLoaded = false;
            base.ReadTuningSettings();
            if (IsManualTuningSupported)
            {
                LoadManualTuningConfiguration();
            }
            _dataLoaded = true;
        }

        

        /// <summary>
        /// The context loads state only on the first call. Later calls just recompute the editor
        /// selection from the current properties.
        /// </summary>
        public void LoadManualTuningConfiguration()
        {
            if (!_configurationLoaded)
            {
                _controlModeContext.LoadManualTuninigState(this);
                _configurationLoaded = true; 
            }

            RefreshAvailableForConfigurationParameters();
        }

        /// <summary>
        /// Only a change to CtrlMode re-selects the editor; changes to ModelFollow and FullClosed
        /// do not. Those two must therefore be set before CtrlMode or GainSwitchMode for the
        /// selection to reflect them.
        /// </summary>
        public byte CtrlMode
        {
            get { return _ctrlMode; }
            set
            {
                if (_ctrlMode != value)
                {
                    _ctrlMode = value;
                    NotifyPropertyChanged("CtrlMode");
                    RefreshAvailableForConfigurationParameters();
                }
            }
        }

        public bool ModelFollow
        {
            get { return _modelFollow; }
            set
            {
                if (_modelFollow != value)
                {
                    _modelFollow = value;
                    NotifyPropertyChanged("ModelFollow");
                }
            }
        }

        public bool FullClosed
        {
            get { return _fullClosed; }
            set
            {
                if (_fullClosed != value)
                {
                    _fullClosed = value;
                    NotifyPropertyChanged("FullClosed");
                }
            }
        }

        /// <summary>
        /// Fast update of the need restart state in asynchronous mode
        /// </summary>
        public void UpdateNeedRestartState()
        {
            if (Module.Drive == null || Module.State.NeedRestart)
                return;

            // The component lookup and the update run inside the cancelable operation, with a new
            // communications context for each call.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                var cstate = Module.Drive.GetComponent<Component_State>();
                if(cstate!= null)
                    cstate.UpdateNeedsRestart(oc);
            }, new SimpleCommunicationsContext());
            
        } 

        /// <summary>
        /// Bit flags combined to choose what SaveSettings persists. All (255) sets the low eight
        /// bits, so it covers every flag defined here.
        /// </summary>
        [Flags]
        public enum ManualTuneSetting
        {
            None = 0,
            TuneMode= 1,
            OnlineVibrationSuppression = 2,
            GainSwitchMode = 4,
            ApplicationFunctionSelections = 8,
            /// <summary>
            /// Every gain switching setting (the DX3/DX4 tuning saves the gain switch mode under it): the mode is the only one.
            /// </summary>
            GainSwitchAll = GainSwitchMode,
            All = 255
        }

        /// <summary>
        /// Does nothing until ReadTuningSettings has finished, or while read-only. Otherwise the
        /// context decides what to store for the given flags.
        /// </summary>
        internal void SaveSettings(ManualTuneSetting setting = ManualTuneSetting.All)
        {
            if (!_dataLoaded || this.ReadOnly)
                return;

            _controlModeContext.SaveManualTuninigState(setting);
        }
        #endregion
        
        /// <summary>
        /// A newly assigned editor takes the current ReadOnly value. The previous editor is not
        /// disposed here; all mode editors are released in Dispose.
        /// </summary>
        public ParametersEditorBase ActiveEditor
        {
            get { return _activeEditor; }
            set
            {
                if (!ReferenceEquals(_activeEditor, value))
                {
                    _activeEditor = value;
                    if (_activeEditor != null)
                    {
                        _activeEditor.ReadOnly = ReadOnly;
                    }
                    NotifyPropertyChanged("ActiveEditor");
                }
            }
        } 

        public enum ControlModesEnum : byte
        {
            Position = 0,
            Velocity = 1,
            Torque = 2
        }

        protected override void OnReadOnlyChanged()
        {
            base.OnReadOnlyChanged();
            if (ActiveEditor != null)
            {
                ActiveEditor.ReadOnly = ReadOnly;
            }

            SetReadOnlyOnGainSwitchingEditors(ReadOnly);
        }

        private void SetReadOnlyOnGainSwitchingEditors(bool readOnly)
        {
            if (GainSwitchingLevelAndHysteresisEditor != null)
                GainSwitchingLevelAndHysteresisEditor.ReadOnly = readOnly;
            if (GainSwitchingThresholdEditor != null)
                GainSwitchingThresholdEditor.ReadOnly = readOnly;
            if (GainSwitchTimesEditor != null)
                GainSwitchTimesEditor.ReadOnly = readOnly;
        }

        #region Restart Drive
        /// <summary>
        /// The reconnect happens inside the using block, so the object returned by the reset is
        /// disposed only after the reconnect.
        /// </summary>
        internal void ResetDrive()
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                using (Module.Drive.CtlReset(oc, Localizable.StrRestartDevice_))
                {
                    Module.Drive.CtlReconnect(oc);
                }               
            }, new SimpleCommunicationsContext());
        }

        internal bool CanResetDrive
        {
            get
            {
                // True only for a connected drive whose IsSON flag is false.
                return Module != null && !Module.State.IsSON && Module.State.IsConnected;
            }
        }

        /// <summary>
        /// Raises OnDriveConected each time IsConnected changes while the module is connected. A
        /// NeedRestart change is reported as a change of State.
        /// </summary>
        private void OnDriveStateChanged(object sender, PropertyChangedEventArgs e)
        {             
            if (e.PropertyName == "IsConnected" && Module.State.IsConnected)
            {
                if (OnDriveConected != null)
                    OnDriveConected(this, new EventArgs());
            }
            if (e.PropertyName == "NeedRestart")
            {
                NotifyPropertyChanged("State");
            }
        }

        internal event EventHandler OnDriveConected;

        #endregion

        #region AutoShrink 

        /// <summary>
        /// Starts true; the constructor replaces it with the value stored on the tuning component.
        /// </summary>
        private bool _autoShrinkDiagrams = true;

        public bool AutoShrinkDiagrams
        {
            get { return _autoShrinkDiagrams; }
            set
            {
                if (_autoShrinkDiagrams != value)
                {
                    _autoShrinkDiagrams = value;
                    // Every change is stored on the tuning component, which is where the
                    // constructor reads the value back from.
                    Module.GetComponent<Component_Tuning>().AutoShrinkDiagramsInManualTuning = AutoShrinkDiagrams;
                    NotifyPropertyChanged("AutoShrinkDiagrams");
                }
            }
        }

        #endregion

        /// <summary>
        /// The context field is cleared before the context is disposed, and ActiveEditor is cleared
        /// before the mode editors are disposed. Module must still be non-null here, since the
        /// state unsubscription goes through it.
        /// </summary>
        public override void Dispose()
        {
            //dispose host objects 
            ITuningContext scopehost = _controlModeContext;
            _controlModeContext = null;
            if (scopehost != null)
            {
                scopehost.Dispose();
            }

            ActiveEditor = null;
            Module.State.PropertyChanged -= OnDriveStateChanged;

            //normal editors and builder
            if (_positionControlModeEditor != null)
            {
                _positionControlModeEditor.Dispose();
                _positionControlModeEditor = null;
            }

            if (_speedCtrModeEditor != null)
            {
                _speedCtrModeEditor.Dispose();
                _speedCtrModeEditor = null;
            }

            if (_fullClosedModeEditor != null)
            {
                _fullClosedModeEditor.Dispose();
                _fullClosedModeEditor = null;
            }

            if (_modelFolowModeEditor != null)
            {
                _modelFolowModeEditor.Dispose();
                _modelFolowModeEditor = null;
            }

            if (_compoundParameterEditor != null)
            {
                _compoundParameterEditor.Dispose();
                _compoundParameterEditor = null;
            }

            if (GainSwitchingLevelAndHysteresisEditor != null)
            {
                GainSwitchingLevelAndHysteresisEditor.Dispose();
                GainSwitchingLevelAndHysteresisEditor = null;
            }

            if (GainSwitchingThresholdEditor != null)
            {
                GainSwitchingThresholdEditor.Dispose();
                GainSwitchingThresholdEditor = null;
            }

            if (GainSwitchTimesEditor != null)
            {
                GainSwitchTimesEditor.Dispose();
                GainSwitchTimesEditor = null;
            }

            if (_editorsBuilder != null)
            {
                _editorsBuilder.Dispose();
                _editorsBuilder = null;
            }

            //dispose this
            base.Dispose(); 
        }
    }
}
