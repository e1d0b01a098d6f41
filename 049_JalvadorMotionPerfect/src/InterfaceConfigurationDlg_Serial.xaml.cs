/*
 * Implements a WPF dialog that edits the settings of one serial port. Each Parameter_t member gets
 * a string dependency property, registered once in the static constructor. A per-instance Value
 * object holds that setting's default and starting text and writes it into the property. Combo
 * boxes get their items from static enum-to-label maps when they load. Every property change goes
 * through ValueChangedCallback, which records an error for empty text and recomputes the read-only
 * NoErrorsAndHasChanges flag. OK and Export both call ApplyChanges, which parses the stored enum
 * names back into values, builds a CommunicationsParameters_t and passes it to the parameters
 * object's StoreChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.SETCOM;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for InterfaceConfigurationDlg_Serial.xaml
	/// </summary>
    public partial class InterfaceConfigurationDlg_Serial : TWindow, IDataErrorInfo, IHelp
    {
	    /// <summary>
	    /// The parameters object given to the constructor; it supplies defaults and current
	    /// settings, and ApplyChanges writes accepted edits back into it through StoreChanges.
	    /// </summary>
	    public ControllerCommsParameters_Serial Params
	    {
		    get { return _params; }
	    }

        /// <summary>
        /// Fixed help key returned for the IHelp interface.
        /// </summary>
        public string HelpKeyword
        {
            get { return "MotionPerfect/Communications_Setup"; }
        }

        /// <summary>
        /// Each member name is also the name of a registered dependency property, and
        /// ValueChangedCallback and the IDataErrorInfo indexer turn property names back into
        /// members with Enum.Parse, so renaming a member renames its property as well.
        /// </summary>
        public enum Parameter_t
        {
            Speed,
            DataBits,
            Parity,
            StopBits,
            OperatingMode,
            ModbusTarget,
            Timeout_ms,
            LineType
        };

        /// <summary>
        /// Links one setting to its dependency property on the dialog; values are kept as strings,
        /// either enum member names or the timeout text.
        /// </summary>
        private class Value
        {
            public DependencyProperty _dp; // property bound to this value
            public DependencyObject _owner; // element we're going to be setting property on
            public string _valueDefault; // default value
            /// <summary>
            /// Text present when the dialog opened; IsModified compares against this.
            /// </summary>
            public string _valueBase; // value that system had
            /// <summary>
            /// Null or empty means the value is valid; read by NoErrorsAndHasChangesCoerce and by
            /// the IDataErrorInfo members.
            /// </summary>
            public string _error = null; // Error for this value, if validation fail
            /// <summary>
            /// Set only for LineType when the default line type is DontCare; ignored values are
            /// never validated and never count as modified.
            /// </summary>
            public bool _ignore = false; // indicate whether this value should be applied

            public Value(DependencyObject owner, DependencyProperty dp, string valueDefault, string valueBase)
            {
                _dp = dp;
                _owner = owner;
                _valueDefault = valueDefault;
                _valueBase = valueBase;
                // Writing the property here raises sValueChangedCallback, but this Value is not
                // yet stored in _values, so the indexer returns null and the callback skips
                // validation.
                _owner.SetValue(_dp, valueBase);
                _error = null;
                _ignore = false;
            }

            public void LoadDefault()
            {
                _owner.SetValue(_dp, _valueDefault);
            }

            public void LoadBase()
            {
                _owner.SetValue(_dp, _valueBase);
            }

            /// <summary>
            /// Compares the property's current text with the starting text, e.g. base "baud9600"
            /// against a new "baud19200" gives true.
            /// </summary>
            public bool IsModified
            {
                get { return _owner.GetValue(_dp).ToString() != _valueBase;  }
            }
        }
        //Initial parameters
        private ControllerCommsParameters_Serial _params;             // not null, not initialized

        /// <summary>
        /// Shared by every dialog instance because the properties are registered only once, in the
        /// static constructor.
        /// </summary>
        private static Dictionary<Parameter_t, DependencyProperty> s_properties;
        /// <summary>
        /// The value of this read-only property comes entirely from NoErrorsAndHasChangesCoerce;
        /// the code calls CoerceValue whenever it needs the flag recomputed.
        /// </summary>
        public static DependencyPropertyKey NoErrorsAndHasChangesKey;
        /// <summary>
        /// Set to true by ApplyChanges after it completes without an exception.
        /// </summary>
        public static readonly DependencyProperty ChangesAppliedProperty;
        /// <summary>
        /// These maps fill the combo boxes: SetCbItems puts each key in an item's Tag and each
        /// label in its Content.
        /// </summary>
        public static readonly Dictionary<serialBaudeRate_t, string> BaudrateNames;
        public static readonly Dictionary<serialDataBits_t, string> DataBitNames;
        public static readonly Dictionary<serialStopBits_t, string> StopBitNames;
        public static readonly Dictionary<serialParity_t, string> ParityNames;
        public static readonly Dictionary<serialPortMode_t, string> PortModeNames;
        public static readonly Dictionary<dataArea_t, string> ModbusTargetNames;
        public static readonly Dictionary<serialLine_t, string> LineTypeNames;

        static InterfaceConfigurationDlg_Serial()
        {
            s_properties = new Dictionary<Parameter_t, DependencyProperty>();
            NoErrorsAndHasChangesKey =
                DependencyProperty.RegisterReadOnly("NoErrorsAndHasChanges", typeof (bool), 
                typeof (InterfaceConfigurationDlg_Serial), 
                new PropertyMetadata { CoerceValueCallback = NoErrorsAndHasChangesCoerce });

            ChangesAppliedProperty =
                     DependencyProperty.Register("ChangesApplied", typeof(bool),
                     typeof(InterfaceConfigurationDlg_Serial));

            BaudrateNames = new Dictionary<serialBaudeRate_t, string>
               {
                     {serialBaudeRate_t.baud1200, "1200"},
                     {serialBaudeRate_t.baud2400, "2400"},
                     {serialBaudeRate_t.baud4800, "4800"},
                     {serialBaudeRate_t.baud9600, "9600"},
                     {serialBaudeRate_t.baud19200, "19200"},
                     {serialBaudeRate_t.baud38400, "38400"},
               };
            DataBitNames = new Dictionary<serialDataBits_t, string>
              { {serialDataBits_t.dataBits7, "7"},
                {serialDataBits_t.dataBits8, "8"},
              };

            StopBitNames = new Dictionary<serialStopBits_t, string>
              { {serialStopBits_t.stopBits1, "1"},
                {serialStopBits_t.stopBits2, "2"},
              };

            // Parity, port mode and line type labels come from the localized string table, while
            // baud rate, data bits and stop bits use plain numbers.
            ParityNames = new Dictionary<serialParity_t, string>
              { {serialParity_t.parityNone, StringTable.StrNone},
                {serialParity_t.parityOdd,  StringTable.StrOdd},
                {serialParity_t.parityEven, StringTable.StrEven},
              };

            PortModeNames = new Dictionary<serialPortMode_t, string>
              { {serialPortMode_t.serialPortModeXONXOFFInactive, StringTable.StrXONXOFFInactive},
                {serialPortMode_t.serialPortModeXONXOFFActive, StringTable.StrXONXOFFActive},
                {serialPortMode_t.serialPortModeBreakON, StringTable.StrBreakON},
                {serialPortMode_t.serialPortModeBreakOFF, StringTable.StrBreakOFF},                             
                {serialPortMode_t.serialPortModeModbusSysIntArea, StringTable.StrMODBUSProtocol16BitInteger},                             
                {serialPortMode_t.serialPortModeHostlinkSlave, StringTable.StrHostlinkSlave},
		        {serialPortMode_t.serialPortModeHostlinkMaster, StringTable.StrHostlinkMaster},
                {serialPortMode_t.serialPortModeModbusRealArea, StringTable.StrMODBUSProtocol32BitIEEEFloatingPoint},
                {serialPortMode_t.serialPortModeRemoteClient, StringTable.StrREMOTEEndOfJalvadorPCActiveXSynchronousLink},                             
		        {serialPortMode_t.serialPortModeModbusDintArea, StringTable.StrMODBUSProtocol32bitLongWordIntegers}
              };
            
            ModbusTargetNames = new Dictionary<dataArea_t, string>
              { {dataArea_t.VR,    Localizable.StrVR},
                {dataArea_t.TABLE, Localizable.StrTABLE},
              };
            LineTypeNames = new Dictionary<serialLine_t, string>
              { {serialLine_t.serialLine4WireRS485,     StringTable.Str4WireRS485},
                {serialLine_t.serialLine2WireRS485, StringTable.Str2WireRS485},
              };

            // Registers one string property per Parameter_t member, named after the member, and
            // routes every change to sValueChangedCallback.
            foreach (var p in Enum.GetValues(typeof(Parameter_t)))
            {
                s_properties[(Parameter_t) p] = DependencyProperty.Register(Enum.GetName(typeof(Parameter_t), p),
                                                                            typeof (System.String),
                                                                            typeof (InterfaceConfigurationDlg_Serial),
                                                                            new PropertyMetadata(sValueChangedCallback));
            }
        }

        /// <summary>
        /// Filled in the constructor; if an ApplicationException interrupts it, the entries added
        /// before the failure remain and the indexer returns null for the rest.
        /// </summary>
        private Dictionary<Parameter_t, Value> _values = new Dictionary<Parameter_t, Value>();

        #region Construction
        public InterfaceConfigurationDlg_Serial(ControllerCommsParameters_Serial parms)
        {
            _params = parms;
            // Makes the dialog its own binding source.
            DataContext = this;
            // disable minimize and maximize buttons on window
            Loaded += (s, a) => HideMinimizeAndMaximizeButtons(); 
            InitializeComponent();
            // Defaults come from the default parameter set's Item, converted with as to
            // serialParameters_t; current settings come straight from the parameters object.
            serialParameters_t defaults = _params.Defaults.DefaultParameters.Item as serialParameters_t;
            serialParameters_t current  = _params.Current;
            // try match up current parameters with entries in drop downs, else skip it
            __btnDefaultTimeout.Content = String.Format(StringTable.StrDefaultX, defaults.Timeout_ms);
            // Fill in tooltip of Default button
            string groupTip = string.Format("{0},{1},{2},{3},{4}", defaults.Speed, defaults.DataBits, StopBitNames[defaults.StopBits],
                ParityNames[defaults.Parity], PortModeNames[defaults.OperatingMode]);
            __btnDefaultGroup.ToolTip = groupTip;
            try
            {
                // Each Value stores enum member names produced by ToString, which ApplyChanges
                // later turns back into values with Enum.Parse.
                _values[Parameter_t.Speed] = new Value(this, s_properties[Parameter_t.Speed], defaults.Speed.ToString(), current.Speed.ToString());
                _values[Parameter_t.DataBits] = new Value(this, s_properties[Parameter_t.DataBits], defaults.DataBits.ToString(), current.DataBits.ToString());
                _values[Parameter_t.Parity] = new Value(this, s_properties[Parameter_t.Parity], defaults.Parity.ToString(), current.Parity.ToString());
                _values[Parameter_t.StopBits] = new Value(this, s_properties[Parameter_t.StopBits], defaults.StopBits.ToString(), current.StopBits.ToString());
                _values[Parameter_t.OperatingMode] = new Value(this, s_properties[Parameter_t.OperatingMode], defaults.OperatingMode.ToString(), current.OperatingMode.ToString());
                _values[Parameter_t.ModbusTarget] = new Value(this, s_properties[Parameter_t.ModbusTarget], defaults.ModbusTarget.ToString(), current.ModbusTarget.ToString());
                _values[Parameter_t.Timeout_ms] = new Value(this, s_properties[Parameter_t.Timeout_ms], defaults.Timeout_ms.ToString(), current.Timeout_ms.ToString());
                // When the default line type is DontCare, the starting value is forced to DontCare
                // whatever the current setting is.
                _values[Parameter_t.LineType] = new Value(this, s_properties[Parameter_t.LineType], defaults.LineType.ToString(),
                                                          (defaults.LineType != serialLine_t.serialLineDontCare ?current.LineType : serialLine_t.serialLineDontCare).ToString());
                _values[Parameter_t.LineType]._ignore = (defaults.LineType == serialLine_t.serialLineDontCare);
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            // Computes the flag once for the loaded state; with nothing modified it is false when
            // the controller can be read.
            CoerceValue(NoErrorsAndHasChangesKey.DependencyProperty);
        }
        public bool EnableExportToSTARTUP 
        { 
            get { return (bool)GetValue(EnableExportToSTARTUPProperty); }
            set { SetValue(EnableExportToSTARTUPProperty, value); }
        }
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty EnableExportToSTARTUPProperty = DependencyProperty.Register
            ("EnableExportToSTARTUP", typeof(bool), typeof(InterfaceConfigurationDlg_Serial), new PropertyMetadata(BoxedBool.True));

        /// <summary>
        /// Defaults to true and is updated from the operating mode selection in
        /// OnOperatingModeCombo_SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty IsModbusApplicableProperty = DependencyProperty.Register
            ("IsModbusApplicable", typeof(bool), typeof(InterfaceConfigurationDlg_Serial), new PropertyMetadata(BoxedBool.True));

        public string InterfaceName => Params.UIString;

        public bool CanBeReadFromController => Params.CanBeReadFromController;

        /// <summary>
        /// Filter for the operating mode combo: an item stays visible if the defaults list no
        /// allowed port modes (null) or the list contains the item's Tag.
        /// </summary>
        private bool OperatingModeItemsFilter(object value)
        {
            var pm = (serialPortMode_t)((ComboBoxItem) value).Tag;
            var defaults = _params.Defaults.DefaultParameters.Item as serialParameters_t;
            if (defaults.AllowedPortModes == null) return true;
            return defaults.AllowedPortModes.Contains(pm);
        }

        #endregion
        #region Load/Save and validation
        //==================================
        private bool ApplyChanges()
        {
            ControllerCommsParameters interface1 = _params;
            try
            {
                // Recomputed first so the check below reflects the latest edits and errors.
                CoerceValue(NoErrorsAndHasChangesKey.DependencyProperty);
                // When the flag is false (an error, or no change while the controller is
                // readable), nothing is stored, yet ChangesApplied is still set and true is
                // returned.
                if ((bool) GetValue(NoErrorsAndHasChangesKey.DependencyProperty))
                {
                    CommunicationsParameters_t p = new CommunicationsParameters_t();

                    // Enum.Parse ignores case here; the parsed enum is cast to its integer value.
                    p.baudRate = (int)Enum.Parse(typeof(serialBaudeRate_t), 
                                                 GetValue(_values[Parameter_t.Speed]._dp).ToString(),
                                                 true);
                    p.dataBits = (int)Enum.Parse(typeof(serialDataBits_t), GetValue(_values[Parameter_t.DataBits]._dp).ToString(), true);
                    p.parity = (int)Enum.Parse(typeof(serialParity_t), GetValue(_values[Parameter_t.Parity]._dp).ToString(), true);
                    p.stopBits = (int)Enum.Parse(typeof(serialStopBits_t), GetValue(_values[Parameter_t.StopBits]._dp).ToString(), true);
                    int intMode = (int)Enum.Parse(typeof(serialPortMode_t), GetValue(_values[Parameter_t.OperatingMode]._dp).ToString(), true);
                    // The serial port mode and data area enums are converted to the communication
                    // enums by numeric value.
                    p.mode = (CommunicationsMode_t)(int)Enum.Parse(typeof(serialPortMode_t), GetValue(_values[Parameter_t.OperatingMode]._dp).ToString(), true);
                    p.variable = (CommunicationsModbusDestination_t)(int)Enum.Parse(typeof(dataArea_t), GetValue(_values[Parameter_t.ModbusTarget]._dp).ToString(), true);
                    // Timeout is free text; a non-numeric entry is reported through the
                    // ApplicationException handler below.
                    int timeout;
                    if (!Int32.TryParse(GetValue(_values[Parameter_t.Timeout_ms]._dp).ToString(), out timeout))
                        throw new ApplicationException(StringTable.StrErrorOnApplyingParameters);
                    p.timeout = timeout;
                    // The line type is sent as 0 when the default line type is DontCare; otherwise
                    // it is parsed from the stored name.
                    int intLineType = (_params.Defaults.DefaultParameters.Item as serialParameters_t).LineType == 
                        serialLine_t.serialLineDontCare ? 0 : (int) Enum.Parse(typeof (serialLine_t), GetValue(_values[Parameter_t.LineType]._dp).ToString(), true);
                    p.portMode = (CommunicationsRS485Mode_t)intLineType;

                    // Only this call passes edited settings back to the parameters object.
                    _params.StoreChanges(p);
                }

                SetValue(ChangesAppliedProperty, true);
                return true;
            }
            catch (ApplicationException ex1)
            {
                // On an ApplicationException the error is logged, a message box is shown and false
                // is returned, so OK_Click leaves the dialog open.
                Logger.LogMessage(LogMessageType.Error, ex1.Message, ex1);
                // unable to apply
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrErrorOnApplyingParameters, LogMessageType.Error);
                return false;
            }
        }
        #endregion
        #region Getting and Setting values
        /// <summary>
        /// Returns null for a parameter that has no Value in _values.
        /// </summary>
        private Value this[Parameter_t type]
        {
            // this is used to access values of parameters, to be setters on them
            get { return _values.Keys.Contains(type) ? _values[type] : null; }
            set { _values[type] = value; }
        }

        /// <summary>
        /// Writing the default text raises the change callback, which validates it and recomputes
        /// NoErrorsAndHasChanges.
        /// </summary>
        public void LoadDefaultValue(Parameter_t param)
        {
            this[param].LoadDefault();
        }
        #endregion
        #region Validation
        /// <summary>
        /// baseValue is ignored. The result is true when no value has an error and, if the
        /// controller can be read, at least one non-ignored value differs from its starting text;
        /// for example, clearing the timeout sets an error and makes the result false.
        /// </summary>
        private static object NoErrorsAndHasChangesCoerce(DependencyObject d, object baseValue)
        {
            InterfaceConfigurationDlg_Serial cfg = d as InterfaceConfigurationDlg_Serial;
            var val = (d as InterfaceConfigurationDlg_Serial)._values.Values;
            bool baseResult = val.All(v => String.IsNullOrEmpty(v._error));
            // no point in checking for modifications if we cannot read from controller
            if (!cfg._params.CanBeReadFromController) return baseResult;
            return baseResult && val.Any(v => !v._ignore && v.IsModified);
        }
        /// <summary>
        /// Static property callback that forwards the change to the instance that owns the
        /// property.
        /// </summary>
        private static void sValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InterfaceConfigurationDlg_Serial).ValueChangedCallback(e);
        }
         
        /// <summary>
        /// The only validation is that the text is not empty after trimming: "  " or a non-string
        /// new value (which as turns into null) gets the empty-string error.
        /// </summary>
        private void ValueChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            Parameter_t param = (Parameter_t)Enum.Parse(typeof(Parameter_t), e.Property.Name);
            Value value = this[param];
            if (value != null && !value._ignore)
            {
               try
                {
                    string newValue = e.NewValue as string;
                    newValue = newValue?.Trim();
                    if (!string.IsNullOrEmpty(newValue))
                    {
                        value._error = null;
                    }
                    else
                    {
                        value._error = StringTable.StrEmptyStringIsNotAllowed;
                    }
                }
                catch (Exception e1)
                {
                    value._error = e1.Message;
                }
                // Recomputed after every validated change so controls that depend on the flag stay
                // current.
                CoerceValue(NoErrorsAndHasChangesKey.DependencyProperty);
            }
        }

        #endregion

        #region Implementation of IDataErrorInfo
        /// <summary>
        /// Reports one overall message when any value has an error, otherwise an empty string.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return _values.Values.Any(v => !string.IsNullOrEmpty(v._error)) ? Localizable.StrHasErrors : string.Empty;}
        }

        /// <summary>
        /// The key is a property name; Enum.Parse throws ArgumentException for a name that is not a
        /// Parameter_t member.
        /// </summary>
        string IDataErrorInfo.this[string sType]
        {
            get
            {
                Parameter_t param = (Parameter_t)Enum.Parse(typeof(Parameter_t), sType);
                Value value = this[param];
                return value == null ? null : value._error;
            }
        }
        #endregion Implementation of IDataErrorInfo

        #region Event Handlers
        /// <summary>
        /// Resets only the five grouped settings whose defaults appear in this button's tooltip;
        /// timeout has its own default button, and Modbus target and line type are left unchanged.
        /// </summary>
        private void LoadDefaultGroup_Click(object sender, RoutedEventArgs e)
        {
            _values[Parameter_t.Speed].LoadDefault();
            _values[Parameter_t.DataBits].LoadDefault();
            _values[Parameter_t.Parity].LoadDefault();
            _values[Parameter_t.StopBits].LoadDefault();
            _values[Parameter_t.OperatingMode].LoadDefault();
        }

        /// <summary>
        /// Port 1 and port 2 map to their startup program sections; any other port number leaves
        /// section at 0, so nothing happens.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            StartupProgram.StartupProgramGenerationDlg.Section section = 0;
            if (_params.Current.PortNumber == 1)
            {
                section = StartupProgram.StartupProgramGenerationDlg.Section.SerialPort1;
            }
            else if (_params.Current.PortNumber == 2)
            {
                section = StartupProgram.StartupProgramGenerationDlg.Section.SerialPort2;
            }
            // ApplyChanges comes last in the condition, so settings are stored only when the
            // startup-program command can run.
            if (section != 0
                && MainWindow.Cmd_ModifyStartupProgram.CanExecute(section, MainWindow.Instance)
                && ApplyChanges())
            {
                MainWindow.Cmd_ModifyStartupProgram.Execute(section, MainWindow.Instance);
            }
        }

        private void Timeout_Default_Click(object sender, RoutedEventArgs e)
        {
            LoadDefaultValue(Parameter_t.Timeout_ms);
        }

        /// <summary>
        /// Adds one item per dictionary entry, in the dictionary's enumeration order.
        /// </summary>
        private void SetCbItems(ComboBox cb, System.Collections.IDictionary d)
        {
            foreach (var key in d.Keys)
            {
                cb.Items.Add( new ComboBoxItem{Tag=key, Content=d[key]});
            }
        }
        private void CbBaudrate_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, BaudrateNames);
        }

        private void CbDataBits_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, DataBitNames);
        }

        private void CbStopBits_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, StopBitNames);
        }

        private void CbParity_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, ParityNames);
        }

        private void CbOperatingMode_OnLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = (ComboBox) sender;
            SetCbItems(cb, PortModeNames);
            // The filter is attached after the items are added, so the items the defaults do not
            // allow are hidden.
            cb.Items.Filter = OperatingModeItemsFilter;
        }

        private void CbModbusTarget_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, ModbusTargetNames);
        }

        private void CbLineType_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetCbItems((ComboBox)sender, LineTypeNames);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with a true result only after the changes have been applied.
            if (ApplyChanges())
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// The selected item's Tag is cast to serialPortMode_t; any exception from a missing item
        /// or a Tag of another type is swallowed, so IsModbusApplicable keeps its previous value.
        /// </summary>
        private void OnOperatingModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            if(combo != null)
            {
                if(combo.SelectedItem != null)
                {
                    var comboBoxItem = combo.SelectedItem as ComboBoxItem;
                    try
                    {
                        var portMode = (serialPortMode_t) comboBoxItem.Tag;
                        
                        SetValue(IsModbusApplicableProperty, IsModbusMode(portMode));
                    }
                    catch { }
                }
            }
        }

        #endregion Event Handlers

        #region IsModbusMode
        /// <summary>
        /// True only for the three Modbus modes: 16-bit integer, IEEE float and 32-bit long-word
        /// integer areas.
        /// </summary>
        public static bool IsModbusMode(serialPortMode_t portMode) =>
            portMode == serialPortMode_t.serialPortModeModbusSysIntArea ||
            portMode == serialPortMode_t.serialPortModeModbusRealArea ||
            portMode == serialPortMode_t.serialPortModeModbusDintArea;
        #endregion
    }

}
