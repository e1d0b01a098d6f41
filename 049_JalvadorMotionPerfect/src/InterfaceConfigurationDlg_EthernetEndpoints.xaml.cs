/*
 * Shows one tab per Ethernet endpoint (Modbus TCP, EtherNet/IP input and output), loads each
 * endpoint's integer parameters from a controller slot, and writes back only the values the user
 * changed. Each TabData keeps a Value per Parameter, holding the value read from the controller
 * and the edited value, plus any parse error. Each TabData also exposes one string dependency
 * property per Parameter for binding. Edits flow from those properties into the Value objects.
 * Each change raises ProceedStatusChanged, which makes the control re-coerce the shared Proceed
 * property. InitializeData must run before ApplyChanges, which pushes modified values through the
 * same controller.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERNET;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for InterfaceConfigurationDlg_EthernetEndpoints.xaml
    /// </summary>
    public partial class InterfaceConfigurationDlg_EthernetEndpoints : UserControl
    {
        /// <summary>
        /// Shares the Proceed property with InterfaceConfigurationDlg_Ethernet, but coerces it here
        /// so that it reflects whether any endpoint tab has a valid pending change.
        /// </summary>
        public static DependencyProperty ProceedProperty = InterfaceConfigurationDlg_Ethernet.ProceedProperty.AddOwner
            ( typeof ( InterfaceConfigurationDlg_EthernetEndpoints )
            , new PropertyMetadata()
                {
                    CoerceValueCallback = ProceedPropertyCoerceValue
                }
            );

        /// <summary>
        /// Set once by the first InitializeData call and reused by ApplyChanges to write values
        /// back.
        /// </summary>
        Controller _ctrl;
        int _slotID;
        /// <summary>
        /// One entry per endpoint tab, built in InitializeData; null until then, which makes
        /// ApplyChanges do nothing.
        /// </summary>
        TabData[] _data;
        /// <summary>
        /// Value-to-label pairs for the data location choices, handed to every tab through a
        /// NameProvider.
        /// </summary>
        KeyValuePair<int, string>[] DataLocation_Items = new KeyValuePair<int, string>[]
                {
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_INPUT, StringTable.StrIOInput),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_OUTPUT, StringTable.StrIOOutput),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_VR_ALIAS, Localizable.StrVR),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_TABLE, Localizable.StrTABLE),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_DIO_INPUT, StringTable.StrDigitalIOInput),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_DIO_OUTPUT, StringTable.StrDigitalIOOutput),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_STICK_INPUT, StringTable.StrAnalogueIOInput),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_STICK_OUTPUT, StringTable.StrAnalogueIOOutput),
                };
        /// <summary>
        /// The 16-bit unsigned entry is removed from the copy handed to the tabs when the
        /// controller lacks that feature.
        /// </summary>
        KeyValuePair<int, string>[] DataFormat_Items = new KeyValuePair<int, string>[]
                {
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_16BITINTEGER, StringTable.Str16BitInteger),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_16BITUNSIGNED, StringTable.Str16BitUnsigned),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_32BITINTEGER, StringTable.Str32BitInteger),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_32BITFLOATING, StringTable.Str32BitFloating),
                    new KeyValuePair<int, string>((int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_64BITFLOATING, StringTable.Str64BitFloating),
                };
        KeyValuePair<int, string>[] EndPoint_Items = new KeyValuePair<int, string>[]
                {
                    new KeyValuePair<int, string>(0, Localizable.StrModbus), // modbus tcp
                    new KeyValuePair<int, string>(100, StringTable.StrEthernetIPInput),
                    new KeyValuePair<int, string>(101, StringTable.StrEthernetIPInput),
                };
        /// <summary>
        /// Modbus operation mode choices, keyed by the numeric ModbusOperationMode_t value.
        /// </summary>
        KeyValuePair<int, string>[] OperationMode_Items = new KeyValuePair<int, string>[]
                {
                    new KeyValuePair<int, string>((int)ModbusOperationMode_t.MODBUS_OPERATIONMODE_1_NORMALADDRESSING, StringTable.StrNormalAddressing),
                    new KeyValuePair<int, string>((int)ModbusOperationMode_t.MODBUS_OPERATIONMODE_2_ADDRESSHALVING, StringTable.StrAddressHalving),
                };

        public InterfaceConfigurationDlg_EthernetEndpoints()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the first call does any work, because later calls find _data already set, so a
        /// second controller or slot passed afterwards is ignored.
        /// </summary>
        public void InitializeData(Controller c, int slotID)
        {
            if (_data is null)
            {
                // Hide the 16 bit unsigned format if the controller does not support it.
                var names = new NameProvider()
                {
                    DataLocation = DataLocation_Items,
                    DataFormat = DataFormat_Items,
                    EndPoint = EndPoint_Items,
                    OperationMode = OperationMode_Items,
                };
                if (!c.SupportsFeature("ModbusTCP16BitUnsigned"))
                {
                    // Filters into a new array, so DataFormat_Items itself keeps all five entries.
                    names.DataFormat = DataFormat_Items.Where(x => x.Key != (int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_16BITUNSIGNED).ToArray();
                }

                _ctrl = c;
                _slotID = slotID;
                // All three tabs share the same NameProvider instance, so they show the same label
                // lists.
                this._data = new TabData[]
                {
                    new TabData(_slotID, EndpointID_t.ModbusTCP,StringTable.StrModbusTCP, names),
                    new TabData(_slotID, EndpointID_t.EthernetIPInput, StringTable.StrEthernetIpInput100, names),
                    new TabData(_slotID, EndpointID_t.EthernetIPOutput, StringTable.StrEthernetIpOutput101, names),
                };

                foreach (TabData d in _data)
                {
                    // Each tab reads its values before the handler below is attached, so the
                    // SetValue calls made during the read raise ProceedStatusChanged with no
                    // subscriber.
                    d.ReadFromController(c);

                    d.ProceedStatusChanged += (a, b) =>
                    {
                        InterfaceConfigurationDlg_EthernetEndpoints p = this;
                        // The coercion runs through the UI context, since a DependencyObject must
                        // be touched on its owning thread; 500 is passed as given.
                        CancelableOperation.ExecuteInUIContext(oc =>
                        {
                            p.CoerceValue(ProceedProperty);
                        }, 500);
                    };
                }

                // Binding the tab control to the array makes each TabData the data context of one
                // tab page.
                this.__tabControl.ItemsSource = _data;
            }
        }

        /// <summary>
        /// Writes the tabs in array order; an exception thrown by one tab stops the remaining tabs
        /// from being written.
        /// </summary>
        public void ApplyChanges()
        {
            if (null != _data)
            {
                foreach (var d in _data)
                {
                    d.WriteToController(_ctrl);
                }
            }
        }

        /// <summary>
        /// Property can proceed the OK button.
        /// </summary>
        static private object ProceedPropertyCoerceValue(DependencyObject d, object baseValue)
        {
            // Returns true when at least one tab has no errors and at least one modified value.
            // For example, tab one with an error and tab two with a clean edit still gives true.
            if (d is InterfaceConfigurationDlg_EthernetEndpoints p)
            {
                if (p._data.Any( t => t.GetProceedStatus() ) ) return BoxedBool.True;
            }

            return BoxedBool.False;
        }

        private void ModbusTCPPort_Default_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree to the hosting Ethernet dialog and asks it to restore the
            // default Modbus TCP port; if there is no such parent, the click does nothing.
            var ierFrom = UIExtensions.TryFindParent<InterfaceConfigurationDlg_Ethernet>(this);
            if (ierFrom != null)
            {
                ierFrom.LoadDefaultValue(Function_t.ModbusTCPPort);
            }
        }

        /// <summary>
        /// Carries the label lists that tab templates bind to for their combo boxes.
        /// </summary>
        internal class NameProvider
        {
            public KeyValuePair<int, string>[] DataLocation { get; set; }
            public KeyValuePair<int, string>[] DataFormat { get; set; }
            public KeyValuePair<int, string>[] EndPoint { get; set; }
            public KeyValuePair<int, string>[] OperationMode { get; set; }
        }

        /// <summary>
        /// Holds one endpoint's parameters and reports per-field and overall validation errors to
        /// WPF bindings through IDataErrorInfo.
        /// </summary>
        internal class TabData : DependencyObject, IDataErrorInfo
        {
            /// <summary>
            /// The numeric value of each member is sent to the controller as the endpoint parameter
            /// number, and the member name doubles as the dependency property name.
            /// </summary>
            public enum Parameter
            {
                Address = 0,
                DataLocation = 1,
                DataFormat = 2,
                Length = 3,
                OperationMode = 6,
            }

            /// <summary>
            /// Maps each Parameter to its registered string dependency property; filled once by the
            /// static constructor and shared by all instances.
            /// </summary>
            static Dictionary<Parameter, DependencyProperty> s_properties;
            public static readonly DependencyProperty HasInitErrorProperty = DependencyProperty.Register("HasInitError", typeof(bool), typeof(TabData));
            public bool HasInitError { get { return (bool)GetValue(HasInitErrorProperty); } set { SetValue(HasInitErrorProperty, value); } }

            EndpointID_t _endpointID;
            public EndpointID_t EndpointID { get { return _endpointID; } }
            string _header;
            public string Header { get { return _header; } }

            private NameProvider _nameProvider;
            public NameProvider NameProvider { get { return _nameProvider; } }

            private int _slotID;
            /// <summary>
            /// Filled only with parameters that were read successfully, so a failed read leaves
            /// that parameter absent.
            /// </summary>
            private Dictionary<Parameter, Value> _values = new Dictionary<Parameter, Value>();

            public TabData(int slotID, EndpointID_t endpointID, string uiHeader, NameProvider nameProvider)
            {
                _slotID = slotID;
                _endpointID = endpointID;
                _header = uiHeader;
                _nameProvider = nameProvider;
            }

            /// <summary>
            /// Registers a string property named after each enum member, for example "Address" or
            /// "OperationMode". Those names are what ValueChangedCallback and the IDataErrorInfo
            /// indexer parse back into a Parameter.
            /// </summary>
            static TabData()
            {
                s_properties = new Dictionary<Parameter, DependencyProperty>();
                foreach (Parameter p in Enum.GetValues(typeof(Parameter)))
                {
                    string sName = Enum.GetName(typeof(Parameter), p);
                    DependencyProperty prop = DependencyProperty.Register
                        ( sName
                        , typeof(string)
                        , typeof(TabData)
                        , new PropertyMetadata(sValueChangedCallback)
                        );
                    s_properties[p] = prop;
                }
            }

            private static void sValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as TabData).ValueChangedCallback(e);
            }

            /// <summary>
            /// Turns a bound edit into the Value's integer. A parse failure is not thrown to WPF
            /// but stored as the Value's error, so it shows through IDataErrorInfo.
            /// </summary>
            private void ValueChangedCallback(DependencyPropertyChangedEventArgs e)
            {
                // Recovers the Parameter from the property name, which works only because each
                // property was registered under its enum member's name.
                Parameter p = (Parameter)Enum.Parse(typeof(Parameter), e.Property.Name);
                Value v = _values[p];
                try
                {

                    // A string such as "12a" makes FromString throw, so the catch below stores the
                    // message and IntValue keeps its previous number.
                    if (e.NewValue is string)
                    {
                        v.FromString((string)e.NewValue);
                        v._error = null;
                    }
                    else if (e.NewValue is int)
                    {
                        v.IntValue = (int)e.NewValue;
                        v._error = null;
                    }
                    else
                        v._error = StringTable.StrEmptyStringIsNotAllowed;
                }
                catch (Exception ex)
                {
                    // A null new value, for example after the property is cleared, takes the else
                    // branch and records the empty-string error instead.
                    v._error = ex.Message;
                }

                // Raised after both success and failure, so the Proceed state is re-evaluated
                // either way.
                FireProceedStatusChanged();
            }

            public event EventHandler ProceedStatusChanged;
            public Dictionary<Parameter, Value> Values { get { return _values; } }

            private void FireProceedStatusChanged()
            {
                if ( ProceedStatusChanged != null)
                    ProceedStatusChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Any recorded error wins over modifications. For example, a modified Address together
            /// with an invalid Length gives false, and no errors with nothing modified also gives
            /// false.
            /// </summary>
            public bool GetProceedStatus()
            {
                Dictionary<Parameter, Value>.ValueCollection data = _values.Values;
                if ( data.Any( v => !string.IsNullOrEmpty(v._error)) ) return false;
                if ( data.Any( v => v.IsValueModified )) return true;
                return false;
            }

            /// <summary>
            /// Runs the controller reads through CancelableOperation, then copies each value that
            /// was read into its string dependency property for display.
            /// </summary>
            public void ReadFromController(Controller c)
            {
                bool hasInitError = false;
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // Read all values
                    CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);
                    Int32 data = 0;
                    foreach (KeyValuePair<Parameter, DependencyProperty> p in s_properties)
                    {
                        // A failed read marks the tab with an init error and logs the
                        // communication error, then moves on to the next parameter.
                        if (ETHERNET.ExecuteGetEndpointParameter(c.CommandQueue, _slotID, (int)_endpointID, (int)p.Key, out data, oc))
                        {
                            // The first read creates the Value with equal base and current
                            // numbers. Later reads only replace the current number, so one that
                            // differs from the base shows as modified.
                            if (!_values.ContainsKey(p.Key))
                            {
                                Value v = new Value(p.Key, data);
                                v.PropertyChanged += OnValuePropertyChanged;
                                _values[p.Key] = v;
                            }
                            else
                            {
                                _values[p.Key].IntValue = data;
                            }
                        }
                        else
                        {
                            hasInitError = true;
                            Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                        }
                    }
                }, new SimpleCommunicationsContext(), 100);

                // hasInitError is captured by the lambda and read here after the threaded
                // operation returns.
                this.HasInitError = hasInitError;

                // Assign data to UI.
                foreach (KeyValuePair<Parameter, DependencyProperty> p in s_properties)
                {
                    Value v;
                    if (_values.TryGetValue(p.Key, out v))
                    {
                        // Setting the string triggers ValueChangedCallback, which parses the same
                        // number back, so IntValue is unchanged but any old error is cleared.
                        this.SetValue(p.Value, v.ToString());
                    }
                }
            }

            /// <summary>
            /// Forwards only changes in the modified flag or the export flag as proceed-status
            /// changes, so IntValue notifications alone do not raise it twice.
            /// </summary>
            private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsValueModified" || e.PropertyName == "ExportAsCommand")
                {
                    FireProceedStatusChanged();
                }
            }

            /// <summary>
            /// Sends only modified values and then clears their modified flag. If one write fails,
            /// the exception stops the loop, so values written before it stay cleared and later
            /// ones stay modified.
            /// </summary>
            public void WriteToController(Controller c)
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // Write modified values to controller.
                    foreach ( var i in _values )
                    {
                        if (i.Value.IsValueModified)
                        {
                            if (!ETHERNET.ExecuteSetEndpointParameter(c.CommandQueue, _slotID, (int)_endpointID, (int)i.Key, i.Value.IntValue, oc))
                            {
                                throw new ApplicationException(string.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                            }

                            i.Value.ClearModified(); // Clear modified flag
                        }
                    }
                }, new SimpleCommunicationsContext(), 100);

                // Notifies listeners after the writes, so the Proceed state drops once nothing is
                // left modified.
                FireProceedStatusChanged();
            }

            #region IDataError
            /// <summary>
            /// Any Value holding an error makes the whole tab report a general error message;
            /// otherwise the empty string means no error.
            /// </summary>
            string IDataErrorInfo.Error
            {
                get
                {
                    if (_values.Values.Any(v => v._error != null)) return Localizable.StrHasErrors;
                    return string.Empty;
                }
            }

            string IDataErrorInfo.this[string sType]
            {
                get 
                {
                    // A column name that is not a Parameter member makes Enum.Parse throw an
                    // ArgumentException; a parameter that was never read returns null, which means
                    // no error.
                    Parameter p = (Parameter)Enum.Parse(typeof(Parameter), sType);
                    Value v;
                    if (_values.TryGetValue(p, out v))
                    {
                        return v._error;
                    }
                    return null;
                }
            }
            #endregion

            /// <summary>
            /// Tracks one parameter as the number last read from or written to the controller and
            /// the number now being edited; the two differ exactly when the value is modified.
            /// </summary>
            public class Value : NotifyPropertyChangedBase
            {
                public readonly Parameter _parameter;
                int _currentValue;
                /// <summary>
                /// The reference number for the modified check; it changes only in the constructor
                /// and in ClearModified.
                /// </summary>
                int _baseValue;
                public string _error = null;
                bool _exportAsCommand;

                /// <summary>
                /// Determine if this value is dirty
                /// </summary>
                public bool IsValueModified
                {
                    get
                    {
                        return _currentValue != _baseValue;
                    }
                }

                /// <summary>
                /// Makes the current number the new base after a successful write and raises a
                /// notification only if the flag actually flips.
                /// </summary>
                public void ClearModified()
                {
                    if (_baseValue != _currentValue)
                    {
                        _baseValue = _currentValue;
                        NotifyPropertyChanged("IsValueModified");
                    }
                }

                public bool ExportAsCommand
                {
                    get { return _exportAsCommand; }
                    set 
                    {
                        if (_exportAsCommand != value)
                        {
                            _exportAsCommand = value;
                            NotifyPropertyChanged("ExportAsCommand");
                        }
                    }
                }

                /// <summary>
                /// Setting a different number raises both IntValue and IsValueModified
                /// notifications, since the modified state depends on the current number.
                /// </summary>
                public Int32 IntValue
                {
                    get { return _currentValue; }
                    set
                    {
                        if ( _currentValue != value)
                        {
                            _currentValue = value;
                            NotifyPropertyChanged("IntValue");
                            NotifyPropertyChanged("IsValueModified");
                        }
                    }
                }

                public Value(Parameter p, Int32 value)
                {
                    _parameter = p;
                    _currentValue = _baseValue = value;
                }

                /// <summary>
                /// Any parse failure, including null, empty, non-numeric or out-of-range text such
                /// as "3000000000", is rethrown with the library's not-an-integer message.
                /// </summary>
                public void FromString(string value)
                {
                    try
                    {
                        IntValue = Int32.Parse(value);
                    }
                    catch
                    {
                        throw new ApplicationException(Jalvador.CommunicationsLibrary.Properties.Resources.ErrNotAnIntegerValue);
                    }
                }

                /// <summary>
                /// Gives the current number as decimal text, which ReadFromController assigns to
                /// the bound string property.
                /// </summary>
                public string ToString()
                {
                    return _currentValue.ToString();
                }
            }
        }
    }
}
